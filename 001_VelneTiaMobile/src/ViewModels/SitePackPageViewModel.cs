/*
 * Shows a project's whole site pack directory tree as one list and opens a chosen file in the
 * "Pdf" page. Every arrival on the page reloads Documents for App.ProjectId through
 * ISitePackService. ShowPdf passes the tapped SitePackViewModel under the "SitePackDocument" key,
 * the same key the list page uses for its SitePackDocumentViewModel items.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using VelneTia.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    public class SitePackPageViewModel : ViewModelBase
    {
        private ISitePackService _sitePackService { get; }

        private List<DirectoryStructureViewModel<SitePackViewModel>> _documents;

        public List<DirectoryStructureViewModel<SitePackViewModel>> Documents
        {
            get => _documents;
            set => SetProperty(ref _documents, value);
        }

        public DelegateCommand<object> ShowPdfCommand { get; }

        public SitePackPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, ISitePackService sitePackService) : base(navigationService, eventAggregator)
        {
            Title = "Site Pack";
            _sitePackService = sitePackService;
            ShowPdfCommand = new DelegateCommand<object>(ShowPdf);
        }

        /// <summary>
        /// Parameters that are not a SitePackViewModel are ignored. IsBusy covers only the
        /// navigation call.
        /// </summary>
        private async void ShowPdf(object item)
        {
            if (!(item is SitePackViewModel document) ||
                !CanExecute())
            {
                return;
            }
            IsBusy = true;
            NavigationParameters navParameters = new NavigationParameters();
            navParameters.Add("SitePackDocument", document);
            await _navigationService.NavigateAsync("Pdf", navParameters);
            IsBusy = false;
        }

        private async Task LoadSitePackDirectories()
        {
            IsBusy = true;
            Documents = await _sitePackService.GetSitePackDirectories(App.ProjectId);
            IsBusy = false;
        }

        /// <summary>
        /// Reloads on every arrival, including returns from the "Pdf" page.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await LoadSitePackDirectories();
        }
    }
}
