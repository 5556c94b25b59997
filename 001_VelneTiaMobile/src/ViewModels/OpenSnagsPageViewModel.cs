/*
 * Lists the open snags of the current project and opens the "CloseSnag" page for the one chosen.
 * Each arrival and each refresh syncs open snags, reads them all and keeps only those whose
 * ProjectId equals App.ProjectId. A chosen snag is passed under the "Snag" key.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    public class OpenSnagsPageViewModel : ViewModelBase
    {
        private ISnagService _snagService { get; }

        private ObservableCollection<OpenSnag> _snags;
        public ObservableCollection<OpenSnag> Snags
        {
            get => _snags;
            set => SetProperty(ref _snags, value);
        }

        public DelegateCommand RefreshSnagsCommand { get; }
        public DelegateCommand<object> SnagSelectedCommand { get; }

        public OpenSnagsPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator,
            ISnagService snagService)
            : base(navigationService, eventAggregator)
        {
            Title = "Open Snags";
            _snagService = snagService;

            RefreshSnagsCommand = new DelegateCommand(RefreshSnags, CanExecute);
            SnagSelectedCommand = new DelegateCommand<object>(SnagSelected);
        }

        private async void SnagSelected(object item)
        {
            // The selection command has no CanExecute gate, so taps on anything that is not a
            // snag, or taps made while CanExecute is false, are dropped here.
            if (!(item is OpenSnag snag) || !CanExecute())
            {
                return;
            }

            IsBusy = true;
            await LoadSnag(snag);
            IsBusy = false;
        }

        private async Task LoadSnag(OpenSnag snag)
        {
            NavigationParameters parameters = new NavigationParameters
            {
                { "Snag", snag }
            };

            await _navigationService.NavigateAsync("CloseSnag", parameters);
        }

        private void RefreshSnags()
        {
            LoadSnags();
        }

        private async Task LoadSnagsAsync()
        {
            IsBusy = true;

            // The read below runs only after the sync has completed.
            await _snagService.SyncOpenSnags();

            var snags = await _snagService.GetOpenSnags();

            // Filtering happens here, after the read: with App.ProjectId 3, only snags whose
            // ProjectId is 3 are shown.
            Snags = new ObservableCollection<OpenSnag>(snags.Where(p => p.ProjectId == App.ProjectId));

            IsBusy = false;
        }
	    
        /// <summary>
        /// An async void wrapper, so the synchronous refresh handler and OnNavigatedTo can start
        /// the load without awaiting it.
        /// </summary>
        private async void LoadSnags()
        {
            await LoadSnagsAsync();
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Reloads on every arrival, including when returning from another page.
            LoadSnags();
        }
    }
}
