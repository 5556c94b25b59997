/*
 * Displays a photo passed in by navigation and offers only a back command. OnNavigatedTo reads a
 * PhotoPath stored under the key "PhotoSource" and builds the displayed ImageSource from its
 * Bytes.
 */
using IFileHelper = VelneTia.Mobile.Helpers.IFileHelper;
using Prism.Navigation;
using Prism.Events;
using Prism.Commands;
using Prism.Services;
using System;
using System.IO;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    public class PhotoViewPageViewModel : ViewModelBase
    {
        private IPageDialogService _pageDialogService { get; }

        private ImageSource _photoSource;
        public ImageSource PhotoSource
        {
            get { return _photoSource; }
            set
            {
                SetProperty(ref _photoSource, value);
            }
        }

        public DelegateCommand BackCommand { get; }

        public PhotoViewPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService) :
            base(navigationService, eventAggregator)
        {
            _pageDialogService = pageDialogService;
            BackCommand = new DelegateCommand(Back, CanExecute);
        }

        private async void Back()
        {
            // IsBusy stays true until the back navigation has finished.
            IsBusy = true;
            await _navigationService.GoBackAsync(null, true, true);
            IsBusy = false;
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            IsBusy = true;
            // The key is "PhotoSource" even though the value it holds is a PhotoPath.
            if (!parameters.TryGetValue("PhotoSource", out PhotoPath photoPath))
            {
                return;
            }

            // The stream factory creates a new MemoryStream over the bytes each time the image
            // source is read.
            PhotoSource = ImageSource.FromStream(() => new MemoryStream(photoPath.Bytes));
            IsBusy = false;
        }
    }
}
