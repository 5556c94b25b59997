/*
 * Shows one stored question photo and lets the user replace it with a new camera shot or a gallery
 * pick. OnNavigatedTo takes a PhotoPath from the navigation parameters, keeps it, and turns its
 * Bytes into the displayed ImageSource. Replace asks which source to use and copies the chosen
 * file's path, album path and rotation-corrected bytes into that same PhotoPath object. It then
 * sends the object through MessagingCenter under a message name built from its Identifier and
 * navigates back. Failures inside Replace are published as an ExceptionEvent rather than thrown,
 * and Readonly mirrors the parameter's flag for the view to bind to.
 */
using IFileHelper = VelneTia.Mobile.Helpers.IFileHelper;
using Prism.Navigation;
using Prism.Events;
using Prism.Commands;
using Prism.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    public class PhotoPageViewModel : ViewModelBase
    {
        private IPageDialogService _pageDialogService { get; }
        /// <summary>
        /// Replace writes the new photo's Path, AlbumPath and Bytes into this object before sending
        /// it on.
        /// </summary>
        public PhotoPath PhotoPath { get; set; }
        private IPhotoService _photoService { get; }

        private ImageSource _photoSource;
        public ImageSource PhotoSource
        {
            get { return _photoSource; }
            set
            {
                SetProperty(ref _photoSource, value);
            }
        }


        private bool _readonly;
        public bool Readonly
        {
            get { return _readonly; }
            set
            {
                SetProperty(ref _readonly, value);
            }
        }

        public DelegateCommand ReplaceCommand { get; }
        public DelegateCommand BackCommand { get; }

        public PhotoPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            IPhotoService photoService) :
            base(navigationService, eventAggregator)
        {
            _pageDialogService = pageDialogService;
            _photoService = photoService;
            // Both commands use the base class CanExecute as their guard.
            ReplaceCommand = new DelegateCommand(Replace, CanExecute);
            BackCommand = new DelegateCommand(Back, CanExecute);
        }

        /// <summary>
        /// This is async void, so no caller can await it or catch its exceptions; the whole body
        /// sits in a try that reports errors through ExceptionEvent and clears IsBusy.
        /// </summary>
        private async void Replace()
        {
            try 
            {
                IsBusy = true;
                // Ask user if they want to load a photo from filestore or take a new one
                var selection = await _pageDialogService.DisplayActionSheetAsync("Photo", "Back", "", "Take photo", "Pick from gallery");
                MediaFile file = null;
                // Any other selection, such as the "Back" cancel button, leaves file null, and the
                // method ends below with no change.
                switch (selection)
                {
                    case "Take photo":
                        file = await TakePhoto();
                        break;
                    case "Pick from gallery":
                        file = await PickPhoto();
                        break;
                }

                // This also covers the user cancelling the camera or picker, when the plugin
                // returns null.
                if (file == null)
                {
                    IsBusy = false;
                    return;
                }

                PhotoPath.Path = file.Path;
                PhotoPath.AlbumPath = file.AlbumPath;

                using (var ms = new MemoryStream())
                {
                    // The stream has its orientation corrected for use outside the app. It is
                    // copied into a MemoryStream so the whole image can be kept as a byte array.
                    using (var rotated = file.GetStreamWithImageRotatedForExternalStorage()) rotated.CopyTo(ms);
                    PhotoPath.Bytes = ms.ToArray();
                }

                // The message name embeds the Identifier, e.g. Identifier 7 gives
                // "UpdateQuestionPhoto(7)", so only a subscriber registered for that exact name
                // receives the updated photo.
                MessagingCenter.Send(PhotoPath, $"UpdateQuestionPhoto({PhotoPath.Identifier})");
                // Navigation back happens only after the message is sent, so the listener already
                // holds the new photo when the previous page reappears.
                await _navigationService.GoBackAsync(null, true, true);
                IsBusy = false;
                
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                IsBusy = false;
                return;
            }
        }

        /// <summary>
        /// Captures from the camera at quality 80 and the plugin's Small size. SaveToAlbum keeps an
        /// album copy of the file, whose location Replace stores as AlbumPath.
        /// </summary>
        async Task<MediaFile> TakePhoto() => await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions()
        {
            CompressionQuality = 80,
            PhotoSize = PhotoSize.Small,
            SaveToAlbum = true
        });

        /// <summary>
        /// Picks from the gallery with the same compression and size settings as TakePhoto, without
        /// saving to the album.
        /// </summary>
        async Task<MediaFile> PickPhoto() => await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
        {
            CompressionQuality = 80,
            PhotoSize = PhotoSize.Small
        });

        private async void Back()
        {
            IsBusy = true;
            await _navigationService.GoBackAsync(null, true, true);
            IsBusy = false;
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Without a "PhotoPath" parameter nothing is set, so on a first visit no image is
            // loaded.
            if (!parameters.TryGetValue("PhotoPath", out PhotoPath photoParameter))
            {
                return;
            }
            Title = "Site Report " + photoParameter.Identifier;
            PhotoPath = photoParameter;
            Readonly = photoParameter.Readonly;
            LoadImage();
        }

        private void LoadImage()
        {
            IsBusy = true;
            // FromStream takes a factory, so every time the image is loaded a fresh MemoryStream
            // is made over PhotoPath.Bytes. Bytes is read when the factory runs, not here.
            PhotoSource = ImageSource.FromStream(() => new MemoryStream(PhotoPath.Bytes));
            IsBusy = false;
        }
    }
}
