/*
 * Shows an open snag so the user can close it out: the snag arrives as a navigation parameter, its
 * priority is turned into text and any stored image is shown. The user may add closing detail and
 * one photo, taken or picked, whose bytes are kept in ImageBytes and previewed. Closing asks for
 * confirmation, writes the closer, detail, photo bytes and UTC time onto the snag, and passes it
 * on to the signature page. Back and Close both ask the user first, and neither navigates without
 * a Yes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    public class CloseSnagPageViewModel : ViewModelBase
    {
    #region Fields

        OpenSnag _snag;
        string _priority;
        bool _hasImage;
        bool _showImage;
        ImageSource _snagImage;
        Color _cameraIconColor;
        ImageSource _photoTakenSource;
        string _closedOutDetail;
        string _imagePath;
        string _albumPath;
        /// <summary>
        /// Holds the latest photo's bytes with rotation applied; it stays null until a photo is
        /// taken or picked, and each newer photo replaces it.
        /// </summary>
        byte[] _imageBytes;

    #endregion

    #region Services

        ISnagService _snagService { get; }
        IPhotoService _photoService { get; }
        IPageDialogService _pageDialogService { get; set; }

    #endregion

    #region Properties

        public OpenSnag Snag 
        {
            get => _snag;
            set => SetProperty(ref _snag, value);
        }

        public string Priority 
        {
            get => _priority;
            set => SetProperty(ref _priority, value);
        }

        public bool HasImage 
        {
            get => _hasImage;
            set => SetProperty(ref _hasImage, value);
        }

        public bool ShowImage 
        {
            get => _showImage;
            set => SetProperty(ref _showImage, value);
        }

        public ImageSource SnagImage 
        {
            get => _snagImage;
            set => SetProperty(ref _snagImage, value);
        }

        public Color CameraIconColor 
        {
            get => _cameraIconColor;
            set => SetProperty(ref _cameraIconColor, value);
        }

        public ImageSource PhotoTakenSource 
        {
            get => _photoTakenSource;
            set => SetProperty(ref _photoTakenSource, value);
        }

        public string ClosedOutDetail 
        {
            get => _closedOutDetail;
            set => SetProperty(ref _closedOutDetail, value);
        }

        public string ImagePath 
        {
            get => _imagePath;
            set => SetProperty(ref _imagePath, value);
        }

        public string AlbumPath 
        {
            get => _albumPath;
            set => SetProperty(ref _albumPath, value);
        }

        public byte[] ImageBytes 
        {
            get => _imageBytes;
            set => SetProperty(ref _imageBytes, value);
        }

    #endregion

    #region Commands

        public DelegateCommand BackCommand { get; }
        public DelegateCommand CloseCommand { get; }
        public DelegateCommand ShowImageCommand { get; }
        public DelegateCommand PhotosCommand { get; }

    #endregion

        public CloseSnagPageViewModel(INavigationService navigationService, 
                                            IEventAggregator eventAggregator, 
                                            IPageDialogService pageDialogService,
                                            ISnagService snagService,
                                            IPhotoService photoService)
                                        :base(navigationService, eventAggregator)
        {
            _snagService = snagService;
            _pageDialogService = pageDialogService;
            _photoService = photoService;
            CloseCommand = new DelegateCommand(Close, CanExecute);
            BackCommand = new DelegateCommand(Back, CanExecute);
            ShowImageCommand = new DelegateCommand(ShowImageSelected);
            PhotosCommand = new DelegateCommand(PhotosPressed);
        }

        /// <summary>
        /// Leaves only on Yes; a No keeps the page and whatever detail has been entered.
        /// </summary>
        async void Back()
        {
            IsBusy = true;
            var decision = await _pageDialogService.DisplayAlertAsync("Cancel", 
                                                                    "Any unsaved progress will be lost, do you wish to continue?", 
                                                                    "Yes", 
                                                                    "No");
            if(decision)
            {
                await _navigationService.GoBackAsync();
            }
            IsBusy = false;
        }

        /// <summary>
        /// The action sheet offers "Back" as its cancel; any answer other than the two photo
        /// options, including cancel, falls through the switch and changes nothing.
        /// </summary>
        async void PhotosPressed()
        {
            IsBusy = true;
            var decision = await _pageDialogService.DisplayActionSheetAsync("Photo", "Back", "", "Take photo", "Pick from gallery");
            switch (decision)
            {
                case "Take photo":
                    await TakePhoto();
                    break;
                case "Pick from gallery":
                    await PickPhoto();
                    break;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Opens the camera at quality 80 and small size, also saving the shot to the album. A null
        /// result means the user backed out, so any earlier photo and its preview are kept.
        /// </summary>
        async Task TakePhoto()
        {
            try
            {
                var photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions 
                { 
                    CompressionQuality = 80,
                    PhotoSize = PhotoSize.Small,
                    SaveToAlbum = true
                });
                if(photo == null)
                {
                    IsBusy = false;
                    return;
                }

                ImagePath = photo.Path;
                AlbumPath = photo.AlbumPath;
                using (var ms = new MemoryStream())
                {
                    // The rotated stream is copied out so the stored bytes carry the orientation
                    // fix; both streams are disposed before the bytes are used.
                    using (var rotated = photo.GetStreamWithImageRotatedForExternalStorage()) rotated.CopyTo(ms);
                    ImageBytes = ms.ToArray();
                }
                // The camera icon takes the app's AccentColor resource to show that a photo is
                // attached; OnNavigatedTo starts it at white.
                CameraIconColor = (Color)Application.Current.Resources["AccentColor"];
                UpdateDisplayImage();
            }
            catch (Exception ex)
            {
                // Camera or plugin failures are published as an ExceptionEvent instead of being
                // thrown, and the busy flag is cleared.
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same flow as TakePhoto, but it reads from the gallery and does not save to the album.
        /// </summary>
        async Task PickPhoto()
        {
            try
            {
                var photo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    CompressionQuality = 80,
                    PhotoSize = PhotoSize.Small
                });

                if (photo == null) 
                {
                    IsBusy = false;
                    return;
                }

                ImagePath = photo.Path;
                AlbumPath = photo.AlbumPath;
                using (var ms = new MemoryStream())
                {
                    using (var rotated = photo.GetStreamWithImageRotatedForExternalStorage()) rotated.CopyTo(ms);
                    ImageBytes = ms.ToArray();
                }
                CameraIconColor = (Color)Application.Current.Resources["AccentColor"];
                UpdateDisplayImage();
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                IsBusy = false;
            }
        }

        void UpdateDisplayImage()
        {
            // The factory builds a new stream over ImageBytes on each call, so the image can be
            // read more than once and always uses the bytes current at that moment.
            PhotoTakenSource = ImageSource.FromStream(() => { return new MemoryStream(ImageBytes); });
        }

        void ShowImageSelected()
        {
            ShowImage = !ShowImage;
        }

        /// <summary>
        /// A No clears the busy flag and stops before the snag is touched.
        /// </summary>
        async void Close()
        {
            IsBusy = true;

            var decision = await _pageDialogService.DisplayAlertAsync("Close", "Are you sure you wish to close this snag?", "Yes", "No");
            if(!decision) 
            {
                IsBusy = false;
                return;
            }

            // Guid.Parse throws if App.UserId is not a valid Guid string.
            Snag.ClosedOutById = System.Guid.Parse(App.UserId);
            Snag.CloseDetail = ClosedOutDetail;
            // Null when no photo was added.
            Snag.ClosePhotoReference = ImageBytes;
            Snag.CloseDate = System.DateTime.UtcNow;

            var parameters = new NavigationParameters();
            parameters.Add("Snag", Snag);

            // The updated snag is handed to the signature page as the "Snag" parameter.
            await _navigationService.NavigateAsync("CloseSnagSignature", parameters);
            IsBusy = false;
        }

        /// <summary>
        /// Without a "Snag" parameter the page keeps its previous state; otherwise it resets the
        /// camera icon to white and fills the title, priority and image from the snag.
        /// </summary>
        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if(!parameters.TryGetValue("Snag", out OpenSnag snag)) return;

            IsBusy = true;
            CameraIconColor = Color.White;
            Snag = snag;
            Title = snag.Reference;
            SetPriority();
            SetSnagImage();
            IsBusy = false;
        }

        void SetPriority()
        {
            // Maps 0, 1 and 2 to Low, Medium and High; any other value, such as 3 or -1, shows
            // "Unknown".
            Priority = Snag.Priority == 0 ? "Low" : 
                          Snag.Priority == 1 ? "Medium" : 
                             Snag.Priority == 2 ? "High" :
                             "Unknown";
        } 

        /// <summary>
        /// Null or empty image bytes hide the image. Otherwise the local array is captured, so each
        /// read builds a fresh stream over the snag's own bytes.
        /// </summary>
        void SetSnagImage()
        {
            var snagBytes = Snag.Image;
            if(snagBytes != null && snagBytes.Any()) 
            {
                HasImage = true;
                SnagImage = ImageSource.FromStream(() => { return new MemoryStream(snagBytes); });
                return;
            }
            
            HasImage = false;
        }
    }
}
