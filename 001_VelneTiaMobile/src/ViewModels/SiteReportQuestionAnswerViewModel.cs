/*
 * Holds one question's answer on a site report: notes, a time and an attached photo, and drives
 * the time picker and photo flow for that row. TimePressed copies Time into SelectedTime and opens
 * the picker, dimming the rest through MainOpacity. AddTime writes SelectedTime back to Time,
 * which reformats DisplayTime; CancelTime just closes the picker. If a photo is already attached,
 * PhotosPressed sends it out on "ShowPhoto" and listens for it to come back on a topic keyed by
 * the Question text; otherwise it offers camera or gallery and stores the path, album path and
 * rotated bytes. Published blocks time edits and new photos but still lets an attached photo be
 * viewed.
 */
using System;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using VelneTia.Mobile.Models;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    /// <summary>
    /// The questions page creates and fills these rows through property initialisers, one per
    /// question, so the constructor takes only the dialog service.
    /// </summary>
    public class SiteReportQuestionAnswerViewModel : BindableBase
    {
        #region Backing Variables

        TimeSpan _time;
        string _displayTime;
        Color _timeButtonBackgroundColor;
        Color _timeButtonTextColor;
        Color _cameraIconColor;
        bool _showTime;
        double _mainOpacity;
        /// <summary>
        /// Working value bound to the open picker; it reaches _time only through AddTime.
        /// </summary>
        TimeSpan _selectedTime;
        bool _isBusy;

        #endregion

        #region Services

        readonly IPageDialogService _pageDialogService;

        #endregion
        #region Properties

        public int ReportId { get; set; }
        public bool Published { get; set; }
        public int Id { get; set; }
        public string Question { get; set; }
        public string Notes { get; set; }
        public string ImagePath { get; set; }
        public string AlbumPath { get; set; }
        public byte[] ImageBytes { get; set; }
        /// <summary>
        /// Depends only on ImagePath, so a blank path counts as no image even when ImageBytes is
        /// set.
        /// </summary>
        public bool HasImage { get { return !string.IsNullOrWhiteSpace(ImagePath); } }

        public TimeSpan Time
        {
            get { return _time; }
            set
            {
                SetProperty(ref _time, value);
                // Example: 9 h 5 min gives "09" + ":" + "05" = "09:05". Days and seconds are
                // dropped, so 1 day 2 h shows "02:00".
                DisplayTime = Time.Hours.ToString().PadLeft(2, '0') + ":" + Time.Minutes.ToString().PadLeft(2, '0');
            }
        }

        public string DisplayTime
        {
            get { return _displayTime; }
            set { SetProperty(ref _displayTime, value); }
        }

        public Color TimeButtonBackgroundColor
        {
            get { return _timeButtonBackgroundColor; }
            set { SetProperty(ref _timeButtonBackgroundColor, value); }
        }

        public Color TimeButtonTextColor
        {
            get { return _timeButtonTextColor; }
            set { SetProperty(ref _timeButtonTextColor, value); }
        }

        public Color CameraIconColor
        {
            get { return _cameraIconColor; }
            set { SetProperty(ref _cameraIconColor, value); }
        }

        public bool ShowTime
        {
            get { return _showTime; }
            set { SetProperty(ref _showTime, value); }
        }

        public double MainOpacity
        {
            get { return _mainOpacity; }
            set { SetProperty(ref _mainOpacity, value); }
        }

        public TimeSpan SelectedTime
        {
            get { return _selectedTime; }
            set { SetProperty(ref _selectedTime, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        #endregion

        #region Commands

        public DelegateCommand TimeCommand { get; }
        public DelegateCommand PhotosCommand { get; }
        public DelegateCommand AddTimeCommand { get; }
        public DelegateCommand CancelTimeCommand { get; }

        #endregion

        #region Constructor

        public SiteReportQuestionAnswerViewModel(IPageDialogService pageDialogService)
        {
            _pageDialogService = pageDialogService;
            // Starts in the normal question-button colour that HandleButtonUI returns to after its
            // flash.
            TimeButtonBackgroundColor = (Color)Application.Current.Resources["QuestionButtonBackgroundColor"];
            TimeCommand = new DelegateCommand(TimePressed);
            PhotosCommand = new DelegateCommand(PhotosPressed);
            AddTimeCommand = new DelegateCommand(AddTime);
            CancelTimeCommand = new DelegateCommand(CancelTime);
        }

        #endregion

        #region Messenger

        void SubscribeMessenger()
        {
            // Removing any earlier subscription first means repeated taps never leave two handlers
            // on the same topic.
            UnsubscribeMessenger();

            // The topic includes the Question text, so each row hears only replies for its own
            // photo.
            MessagingCenter.Subscribe<PhotoPath>(this, "UpdateQuestionPhoto(" + Question + ")", (photoPath) =>
            {
                IsBusy = true;

                if (photoPath == null)
                    return;

                // A second filter on the payload, matching the topic's use of Question as the
                // identifier.
                if (photoPath.Identifier != Question)
                    return;

                ImagePath = photoPath.Path;
                AlbumPath = photoPath.AlbumPath;
                ImageBytes = photoPath.Bytes;
                // One-shot: once the photo comes back, this row stops listening until the next
                // time it is viewed.
                UnsubscribeMessenger();
                IsBusy = false;
            });
        }

        void UnsubscribeMessenger()
        {
            MessagingCenter.Unsubscribe<PhotoPath>(this, "UpdateQuestionPhoto(" + Question + ")");
        }

        #endregion
        #region Private Methods

        void ShowHideTimeView()
        {
            ShowTime = !ShowTime;
            // 0.2 dims the main content while the picker is shown; 1 restores it.
            MainOpacity = ShowTime ? 0.2 : 1;
        }

        void TimePressed()
        {
            // On a published report the time cannot change, so the picker never opens.
            if (Published)
            {
                IsBusy = false;
                return;
            }

            // The picker is seeded with the committed time, so CancelTime leaves Time unchanged.
            SelectedTime = Time;
            ShowHideTimeView();
            HandleButtonUI();
        }

        void AddTime()
        {
            Time = SelectedTime;
            // Cleared after the commit; TimePressed reseeds it from Time before the picker opens
            // again.
            SelectedTime = new TimeSpan();
            ShowHideTimeView();
        }

        void CancelTime()
        {
            ShowHideTimeView();
        }

        void HandleButtonUI()
        {
            TimeButtonBackgroundColor = (Color)Application.Current.Resources["AccentColor"];
            // Flashes the accent colour for 50 ms. Returning false makes the timer fire only once.
            Device.StartTimer(TimeSpan.FromMilliseconds(50), () =>
            {
                TimeButtonBackgroundColor = (Color)Application.Current.Resources["QuestionButtonBackgroundColor"];
                return false;

            });
        }

        async void PhotosPressed()
        {
            // Re-entry guard: taps are ignored while a dialog, capture or viewer hand-off is in
            // progress.
            if (IsBusy) return;
            IsBusy = true;

            if (HasImage)
            {
                // Subscribing before sending means a reply raised during the send is not missed.
                SubscribeMessenger();

                var photoPath = new PhotoPath()
                {
                    Identifier = Question,
                    Path = ImagePath,
                    AlbumPath = AlbumPath,
                    Bytes = ImageBytes
                };

                // The questions page handles "ShowPhoto" by opening the photo viewer.
                MessagingCenter.Send(photoPath, "ShowPhoto");
            }
            else
            {
                // Viewing an existing photo is allowed above, but a published report cannot get a
                // new one.
                if (Published)
                {
                    IsBusy = false;
                    return;
                }
                // Any result other than the two options, such as "Back", matches no case and
                // changes nothing.
                var action = await _pageDialogService.DisplayActionSheetAsync("Photo", "Back", "", new string[] { "Take photo", "Pick from gallery" });

                switch (action)
                {
                    case "Take photo":
                        await TakePhoto();
                        break;
                    case "Pick from gallery":
                        await PickPhoto();
                        break;
                }
            }

            // Reached on every path out of the method, including after the viewer hand-off.
            IsBusy = false;
        }

        async Task TakePhoto()
        {
            try
            {
                // Small size at quality 80. SaveToAlbum keeps a copy in the device album, which is
                // what fills AlbumPath.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                {
                    CompressionQuality = 80,
                    PhotoSize = PhotoSize.Small,
                    SaveToAlbum = true
                });

                // A null file means the user left the camera without taking a photo.
                if (file == null)
                {
                    IsBusy = false;
                    return;
                }

                ImagePath = file.Path;
                AlbumPath = file.AlbumPath;

                using (var memoryStream = new System.IO.MemoryStream())
                {
                    // ImageBytes is taken from the rotated stream, so the stored bytes are upright
                    // while ImagePath still names the original file.
                    using (var rotated = file.GetStreamWithImageRotatedForExternalStorage()) rotated.CopyTo(memoryStream);
                    ImageBytes = memoryStream.ToArray();
                }

                // The accent camera icon marks the row as having a photo, the same rule the
                // questions page applies when loading saved answers.
                CameraIconColor = (Color)Application.Current.Resources["AccentColor"];

            }
            catch (Exception)
            {
                IsBusy = false;
            }
        }

        async Task PickPhoto()
        {
            try
            {
                // Same steps as TakePhoto, but from the gallery and without saving to an album.
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                {
                    CompressionQuality = 80,
                    PhotoSize = PhotoSize.Small,
                });

                if (file == null)
                {
                    IsBusy = false;
                    return;
                }

                ImagePath = file.Path;
                AlbumPath = file.AlbumPath;

                using (var memoryStream = new System.IO.MemoryStream())
                {
                    using (var rotated = file.GetStreamWithImageRotatedForExternalStorage()) rotated.CopyTo(memoryStream);
                    ImageBytes = memoryStream.ToArray();
                }

                CameraIconColor = (Color)Application.Current.Resources["AccentColor"];

            }
            catch (Exception)
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}
