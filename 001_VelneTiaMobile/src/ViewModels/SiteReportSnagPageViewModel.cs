/*
 * Edits one snag of a site report, then saves and sends it through the report service.
 * OnNavigatedTo takes the report and the optional snag once, decides whether the page is
 * read-only, and LoadSnag fills the fields and the Title. The Title keys the MessagingCenter
 * subscription used when the photo page replies with new bytes, while a new photo comes straight
 * from the camera or gallery plugin; both paths end in UpdateDisplayImage. Save validates the
 * required fields, builds a SiteReportSnag from the report and the fields, saves it, sends it by
 * the returned LocalId and goes back.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    /// <summary>
    /// Form for one snag on a site report. A new snag is opened with "SiteReport" only, while an
    /// existing one also carries "Snag".
    /// </summary>
    public class SiteReportSnagPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Held from the first arrival on. Its presence tells OnNavigatedTo that the page is
        /// already set up, and Save copies its references and LocalId into the snag.
        /// </summary>
        private SiteReport _siteReport;
        private bool _published;
        /// <summary>
        /// Stays default for a new snag, and an existing snag's LocalId is passed back on save.
        /// </summary>
        private int _localId;
        /// <summary>
        /// Left null for a new snag; an existing snag's reference is carried through unchanged on
        /// save.
        /// </summary>
        private string _reference;

        /// <summary>
        /// Date and time are edited separately and joined on save as ReportDate.Date + ReportTime,
        /// so a picked day plus 14:30 gives that day at 14:30.
        /// </summary>
        private DateTime _reportDate;
        private TimeSpan _reportTime;
        private string _location;
        private byte[] _imageBytes;
        private string _snagDetail;
        private string _toBeClosedOutBy;
        private bool _priorityLow;
        private bool _priorityMedium;
        private bool _priorityHigh;
        /// <summary>
        /// White without a photo and the app's AccentColor resource with one; only
        /// UpdateDisplayImage sets it.
        /// </summary>
        private Color _cameraIconColor;
        private ImageSource _photoTakenSource;

        private ISiteReportService _siteReportService { get; }
        private IPageDialogService _pageDialogService { get; }

        public bool Published
        {
            get { return _published; }
            set { SetProperty(ref _published, value); }
        }

        public DateTime ReportDate
        {
            get { return _reportDate; }
            set { SetProperty(ref _reportDate, value); }
        }

        public TimeSpan ReportTime
        {
            get { return _reportTime; }
            set { SetProperty(ref _reportTime, value); }
        }

        public string Location
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        public byte[] ImageBytes
        {
            get { return _imageBytes; }
            set { SetProperty(ref _imageBytes, value); }
        }

        public string SnagDetail
        {
            get { return _snagDetail; }
            set { SetProperty(ref _snagDetail, value); }
        }

        public string ToBeClosedOutBy
        {
            get { return _toBeClosedOutBy; }
            set { SetProperty(ref _toBeClosedOutBy, value); }
        }

        public bool PriorityLow
        {
            get { return _priorityLow; }
            set { SetProperty(ref _priorityLow, value); }
        }

        public bool PriorityMedium
        {
            get { return _priorityMedium; }
            set { SetProperty(ref _priorityMedium, value); }
        }

        public bool PriorityHigh
        {
            get { return _priorityHigh; }
            set { SetProperty(ref _priorityHigh, value); }
        }

        /// <summary>
        /// A snag keeps only the photo's bytes, so they tell whether one is attached.
        /// </summary>
        public bool HasImage
        {
            get { return ImageBytes != null; }
        }

        public Color CameraIconColor
        {
            get { return _cameraIconColor; }
            set { SetProperty(ref _cameraIconColor, value); }
        }

        public ImageSource PhotoTakenSource
        {
            get { return _photoTakenSource; }
            set { SetProperty(ref _photoTakenSource, value); }
        }

        /// <summary>
        /// PhotosCommand and PriorityCommand have no CanExecute predicate; Priority checks it
        /// inside its handler instead.
        /// </summary>
        public DelegateCommand PhotosCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand<object> PriorityCommand { get; }

        public SiteReportSnagPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            ISiteReportService siteReportService)
            : base(navigationService, eventAggregator)
        {
            _siteReportService = siteReportService;
            _pageDialogService = pageDialogService;

            SaveCommand = new DelegateCommand(Save, CanExecute);
            BackCommand = new DelegateCommand(Back, CanExecute);
            PhotosCommand = new DelegateCommand(PhotosPressed);
            PriorityCommand = new DelegateCommand<object>(Priority);
        }

        /// <summary>
        /// The parameter is the option's label. The three priority flags are set so at most one is
        /// true, and an unknown string changes nothing.
        /// </summary>
        private void Priority(object item)
        {
            // Non-string parameters are ignored, along with taps while CanExecute is false.
            if (item is string priority && CanExecute())
            {
                switch (priority)
                {
                    case "Low":
                        PriorityLow = true;
                        PriorityMedium = false;
                        PriorityHigh = false;
                        break;

                    case "Medium":
                        PriorityLow = false;
                        PriorityMedium = true;
                        PriorityHigh = false;
                        break;

                    case "High":
                        PriorityLow = false;
                        PriorityMedium = false;
                        PriorityHigh = true;
                        break;
                }
            }
        }

        private void SubscribeMessenger()
        {
            // Dropping any earlier subscription first means repeated taps leave only one handler
            // under this key.
            UnsubscribeMessenger();

            // The photo page replies under the Title it was given as Identifier, so Title must not
            // change between subscribing and the reply.
            MessagingCenter.Subscribe<PhotoPath>(this, $"UpdateQuestionPhoto({Title})", (photoPath) =>
            {
                // The key already holds the Title, and the Identifier check also drops replies
                // made for another title.
                if (photoPath is null || photoPath.Identifier != Title)
                    return;

                ImageBytes = photoPath.Bytes;
                UpdateDisplayImage();

                // One reply per opening: the next view of the photo subscribes again.
                UnsubscribeMessenger();
            }, null);
        }

        private void UnsubscribeMessenger()
        {
            // Unsubscribes under the current Title, so it matches only if Title is unchanged since
            // SubscribeMessenger.
            MessagingCenter.Unsubscribe<PhotoPath>(this, $"UpdateQuestionPhoto({Title})");
        }

        /// <summary>
        /// The factory opens a new MemoryStream over ImageBytes each time the source is read; with
        /// no photo there is nothing to show.
        /// </summary>
        private void UpdateDisplayImage()
        {
            // The lambda captures this local array, so a later ImageBytes assignment does not
            // change what an existing source shows; the next call builds a new source.
            var imageBytes = ImageBytes;
            PhotoTakenSource = imageBytes == null ? null : ImageSource.FromStream(() => new MemoryStream(imageBytes));
            CameraIconColor = HasImage ? (Color)Application.Current.Resources["AccentColor"] : Color.White;
        }

        /// <summary>
        /// With a photo attached the photo page is opened to view or replace it; otherwise the user
        /// takes one or picks one from the gallery.
        /// </summary>
        private async void PhotosPressed()
        {
            // Any exception from navigation or the media plugin is swallowed; the only recovery is
            // clearing IsBusy.
            try
            {
                IsBusy = true;

                if (HasImage)
                {
                    // Subscribing before navigating keeps the reply from arriving with no handler.
                    SubscribeMessenger();

                    var navParam = new NavigationParameters();
                    navParam.Add("PhotoPath", new PhotoPath()
                    {
                        Identifier = Title,
                        Bytes = ImageBytes
                    });

                    await _navigationService.NavigateAsync("Photo", navParam, true, true);
                }
                else
                {
                    // Returns the text of the chosen button; "Back" matches neither case below and
                    // leaves file null.
                    var actionResult = await _pageDialogService.DisplayActionSheetAsync("Photo", "Back", "", "Take photo", "Pick from gallery");

                    MediaFile file = null;

                    switch (actionResult)
                    {
                        case "Take photo":
                            // Both sources ask for small images at quality 80; only a taken photo
                            // is also saved to the album.
                            file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                            {
                                CompressionQuality = 80,
                                PhotoSize = PhotoSize.Small,
                                SaveToAlbum = true
                            });
                            break;
                        case "Pick from gallery":
                            file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                            {
                                CompressionQuality = 80,
                                PhotoSize = PhotoSize.Small
                            });
                            break;
                    }

                    // Reached when the user backs out or the plugin returns no file; nothing is
                    // attached and the page stays as it was.
                    if (file is null)
                    {
                        IsBusy = false;
                        return;
                    }

                    using (var ms = new MemoryStream())
                    {
                        // The plugin's rotated stream is copied whole into memory, and only the
                        // bytes are kept on the view model.
                        using (var rotated = file.GetStreamWithImageRotatedForExternalStorage()) rotated.CopyTo(ms);
                        ImageBytes = ms.ToArray();
                    }

                    UpdateDisplayImage();
                }

                IsBusy = false;
            }
            catch
            {
                IsBusy = false;
            }
        }

        private async void Save()
        {
            // Skips a second tap while a save or another busy task is running.
            if (IsBusy)
                return;

            IsBusy = true;

            // Valid shows its own alert, so a failure just drops through to clear IsBusy.
            if (await Valid())
            {
                // For a new snag _localId is 0 and _reference is null; ReportId and both
                // references come from the parent report.
                var siteReportSnag = new SiteReportSnag
                {
                    MobileReference = _siteReport.MobileReference,
                    LocalId = _localId,
                    ReportId = _siteReport.LocalId,
                    Reference = _reference,
                    SiteReportReference = _siteReport.Reference,
                    Reported = ReportDate.Date + ReportTime,
                    Location = Location,
                    ImageBytes = ImageBytes,
                    SnagDetail = SnagDetail,
                    ToBeClosedOutBy = ToBeClosedOutBy,
                    PriorityLow = PriorityLow,
                    PriorityMedium = PriorityMedium,
                    PriorityHigh = PriorityHigh
                };

                // The snag is sent by the LocalId the save returns, so a new snag is sent under
                // its assigned id; a failed send leaves it Pending.
                var result = await _siteReportService.SaveSiteReportSnag(siteReportSnag);
                await _siteReportService.SendSiteReportSnag(result.LocalId);

                // The page is left only after a valid save; invalid input keeps it open with its
                // edits.
                await _navigationService.GoBackAsync();
            }

            IsBusy = false;
        }

        /// <summary>
        /// Lists every missing field marked * in one alert. Date and time always hold a value, and
        /// the photo is optional.
        /// </summary>
        private async Task<bool> Valid()
        {
            var title = "The following information is required.";
            var sb = new StringBuilder();
            // Every check runs even after one fails, so all missing fields are collected at once.
            bool valid = true;

            if (string.IsNullOrWhiteSpace(Location))
            {
                sb.AppendLine("Location");
                valid = false;
            }

            if (string.IsNullOrWhiteSpace(SnagDetail))
            {
                sb.AppendLine("Snag detail/defect found");
                valid = false;
            }

            if (string.IsNullOrWhiteSpace(ToBeClosedOutBy))
            {
                sb.AppendLine("To be closed out by");
                valid = false;
            }

            // Priority counts as one required field: any one of the three flags satisfies it.
            if (!PriorityLow && !PriorityMedium && !PriorityHigh)
            {
                sb.AppendLine("Priority");
                valid = false;
            }

            // With Location and Priority missing, the alert body is the two lines "Location" and
            // "Priority".
            if (!valid)
                await _pageDialogService.DisplayAlertAsync(title, sb.ToString(), "OK");

            return valid;
        }

        private async void Back()
        {
            IsBusy = true;

            // A read-only snag has no edits to lose, so it leaves without asking.
            if (Published)
            {
                await _navigationService.GoBackAsync();
            }
            else
            {
                var result = await _pageDialogService.DisplayAlertAsync("Cancel", "Any unsaved progress will be lost, do you wish to continue?", "Yes", "No");

                if (result)
                    await _navigationService.GoBackAsync();
            }

            IsBusy = false;
        }

        /// <summary>
        /// Null means a new snag, reported now and titled "SNAG - " plus today's short date. That
        /// title also keys the photo messages.
        /// </summary>
        private void LoadSnag(SiteReportSnag snag)
        {
            if (snag is null)
            {
                // Reset so that Save passes the default LocalId for a new snag.
                _localId = default;
                Title = $"SNAG - {DateTime.Now.ToShortDateString()}";

                // Date and time are split from DateTime.Now in the same way Save will rejoin them.
                ReportDate = DateTime.Now.Date;
                ReportTime = DateTime.Now.TimeOfDay;
                // With no photo, this clears the source and sets the camera icon white.
                UpdateDisplayImage();
                return;
            }

            _localId = snag.LocalId;

            // Published is final before LoadSnag runs, so the title shows the read-only state;
            // because the title keys the photo messages, the key also differs between the two
            // states.
            if (Published)
                Title = $"{snag.Reference} (Readonly)";
            else
                Title = snag.Reference;

            _reference = snag.Reference;
            ReportDate = snag.Reported.Date;
            ReportTime = snag.Reported.TimeOfDay;
            Location = snag.Location;
            // The bytes are loaded before UpdateDisplayImage, so the stored photo shows and
            // colours the icon.
            ImageBytes = snag.ImageBytes;
            SnagDetail = snag.SnagDetail;
            ToBeClosedOutBy = snag.ToBeClosedOutBy;
            PriorityLow = snag.PriorityLow;
            PriorityMedium = snag.PriorityMedium;
            PriorityHigh = snag.PriorityHigh;
            UpdateDisplayImage();
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Later arrivals, such as a return from the photo page, keep the loaded report and any
            // unsaved edits instead of reloading.
            if (_siteReport != null)
                return;

            // Without a report the page stays empty and nothing else is read.
            if (!parameters.TryGetValue("SiteReport", out SiteReport siteReport))
                return;

            _siteReport = siteReport;
            // A completed report makes every snag on it read-only.
            Published = siteReport.Complete;

            // The result is ignored; a missing Snag leaves snag null, which LoadSnag treats as a
            // new snag.
            parameters.TryGetValue("Snag", out SiteReportSnag snag);

            // A pending or already sent snag is read-only even when the report is not complete.
            if (snag != null && (snag.Pending || snag.Id > 0))
                Published = true;

            // Runs last, so Published is settled before the title is built.
            LoadSnag(snag);
        }
    }
}
