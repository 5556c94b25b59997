/*
 * Edits or displays one close call of a site report. The fields are location, event type,
 * description, lighting, consequences, actions, suggestions and an optional photo. OnNavigatedTo
 * takes the SiteReport and an optional CloseCall, loads event types, then fills the properties
 * from the close call or starts a new one. PhotosPressed takes or picks a photo, or opens an
 * existing one on the Photo page, whose reply returns through MessagingCenter under a name built
 * from Title. Save validates the required fields, builds a SiteReportCloseCall from the
 * properties, saves it, sends it by its returned LocalId and goes back.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    public class SiteReportCloseCallPageViewModel : ViewModelBase
    {
        private SiteReport _siteReport;
        private bool _published;
        /// <summary>
        /// LocalId of the close call being edited, or default when LoadCloseCall starts a new one;
        /// Save copies it into the record it builds.
        /// </summary>
        private int _localId;
        /// <summary>
        /// Reference of the loaded close call; it stays null for a new one and is passed unchanged
        /// into the saved record.
        /// </summary>
        private string _reference;

        private string _location;
        private List<SiteReportEventType> _eventTypes;
        private SiteReportEventType _selectedEventType;
        /// <summary>
        /// ImagePath, AlbumPath and ImageBytes describe the current photo together and are set as a
        /// group, from a media file, a Photo page reply or a loaded close call.
        /// </summary>
        private string _imagePath;
        private string _albumPath;
        private byte[] _imageBytes;
        private string _descriptionOfEvents;
        /// <summary>
        /// LightingCondition sets exactly one of the three lighting flags; LoadCloseCall copies
        /// them as stored, and Valid only needs at least one of them to be true.
        /// </summary>
        private bool _lightingConditionDaylight;
        private bool _lightingConditionNight;
        private bool _lightingConditionArtificial;
        private string _possibleConsequences;
        private string _immediateAction;
        private string _preventReoccuranceSuggestions;
        private Color _cameraIconColor;
        private ImageSource _photoTakenSource;

        private ISiteReportService _siteReportService { get; }
        private IPageDialogService _pageDialogService { get; }
        private IPhotoService _photoService { get; }
        private ISiteReportEventTypeService _siteReportEventTypeService { get; }

        public bool Published
        {
            get { return _published; }
            set { SetProperty(ref _published, value); }
        }

        public string Location
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        public List<SiteReportEventType> EventTypes
        {
            get { return _eventTypes; }
            set { SetProperty(ref _eventTypes, value); }
        }

        public SiteReportEventType SelectedEventType
        {
            get { return _selectedEventType; }
            set { SetProperty(ref _selectedEventType, value); }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set { SetProperty(ref _imagePath, value); }
        }

        public string AlbumPath
        {
            get { return _albumPath; }
            set { SetProperty(ref _albumPath, value); }
        }

        public byte[] ImageBytes
        {
            get { return _imageBytes; }
            set { SetProperty(ref _imageBytes, value); }
        }

        public string DescriptionOfEvents
        {
            get { return _descriptionOfEvents; }
            set { SetProperty(ref _descriptionOfEvents, value); }
        }

        public bool LightingConditionDaylight
        {
            get { return _lightingConditionDaylight; }
            set { SetProperty(ref _lightingConditionDaylight, value); }
        }

        public bool LightingConditionNight
        {
            get { return _lightingConditionNight; }
            set { SetProperty(ref _lightingConditionNight, value); }
        }

        public bool LightingConditionArtificial
        {
            get { return _lightingConditionArtificial; }
            set { SetProperty(ref _lightingConditionArtificial, value); }
        }

        public string PossibleConsequences
        {
            get { return _possibleConsequences; }
            set { SetProperty(ref _possibleConsequences, value); }
        }

        public string ImmediateAction
        {
            get { return _immediateAction; }
            set { SetProperty(ref _immediateAction, value); }
        }

        public string PreventReoccuranceSuggestions
        {
            get { return _preventReoccuranceSuggestions; }
            set { SetProperty(ref _preventReoccuranceSuggestions, value); }
        }

        /// <summary>
        /// PhotosPressed uses this to choose between viewing the current photo and getting a new
        /// one.
        /// </summary>
        public bool HasImage
        {
            get { return !string.IsNullOrWhiteSpace(ImagePath); }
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

        public DelegateCommand PhotosCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand<object> LightingConditionCommand { get; }

        public SiteReportCloseCallPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPhotoService photoService,
            IPageDialogService pageDialogService,
            ISiteReportService siteReportService,
            ISiteReportEventTypeService siteReportEventTypeService)
            : base(navigationService, eventAggregator)
        {
            _siteReportService = siteReportService;
            _pageDialogService = pageDialogService;
            _photoService = photoService;
            _siteReportEventTypeService = siteReportEventTypeService;

            SaveCommand = new DelegateCommand(Save, CanExecute);
            BackCommand = new DelegateCommand(Back, CanExecute);
            PhotosCommand = new DelegateCommand(PhotosPressed);
            LightingConditionCommand = new DelegateCommand<object>(LightingCondition);
        }

        /// <summary>
        /// The command parameter names the lighting choice. "Daylight", "Night" or "Artificial"
        /// sets that flag and clears the other two; any other string or a non-string leaves all
        /// three unchanged.
        /// </summary>
        private void LightingCondition(object item)
        {
            if (item is string lighting && CanExecute())
            {
                IsBusy = true;

                switch (lighting)
                {
                    case "Daylight":
                        LightingConditionDaylight = true;
                        LightingConditionNight = false;
                        LightingConditionArtificial = false;
                        break;

                    case "Night":
                        LightingConditionDaylight = false;
                        LightingConditionNight = true;
                        LightingConditionArtificial = false;
                        break;

                    case "Artificial":
                        LightingConditionDaylight = false;
                        LightingConditionNight = false;
                        LightingConditionArtificial = true;
                        break;
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Unsubscribing first means repeated calls leave at most one handler for this view model.
        /// The message name embeds Title, so Title must be the same when UnsubscribeMessenger runs,
        /// or the names will not match.
        /// </summary>
        private void SubscribeMessenger()
        {
            UnsubscribeMessenger();

            MessagingCenter.Subscribe<PhotoPath>(this, $"UpdateQuestionPhoto({Title})", (photoPath) =>
            {
                IsBusy = true;

                if (photoPath is null)
                    return;

                // A reply whose Identifier differs from Title is ignored, and the subscription
                // stays active for the next message.
                if (photoPath.Identifier != Title)
                    return;

                // The displayed image is rebuilt from the replaced bytes.
                ImagePath = photoPath.Path;
                AlbumPath = photoPath.AlbumPath;
                ImageBytes = photoPath.Bytes;

                UpdateDisplayImage();

                // The handler removes itself after one accepted reply, so each visit to the Photo
                // page gives at most one update.
                UnsubscribeMessenger();

                IsBusy = false;
            }, null);

        }

        private void UnsubscribeMessenger()
        {
            MessagingCenter.Unsubscribe<PhotoPath>(this, $"UpdateQuestionPhoto({Title})");
        }

        private void UpdateDisplayImage()
        {
            // The factory opens a new MemoryStream over ImageBytes each time the source is read,
            // so the image can be loaded repeatedly; with no bytes there is no image.
            PhotoTakenSource = ImageBytes == null ? null : ImageSource.FromStream(() => new MemoryStream(ImageBytes));
        }

        private async void PhotosPressed()
        {
            try
            {
                IsBusy = true;

                // When a photo already exists, the subscription is made before navigating so that
                // the Photo page's reply can be caught. The page gets the current path, album path
                // and bytes under the Title identifier.
                if (HasImage)
                {
                    SubscribeMessenger();

                    var navParam = new NavigationParameters();
                    navParam.Add("PhotoPath", new PhotoPath()
                    {
                        Identifier = Title,
                        AlbumPath = AlbumPath,
                        Path = ImagePath,
                        Bytes = ImageBytes
                    });

                    await _navigationService.NavigateAsync("Photo", navParam, true, true);
                }
                else
                {
                    // Choosing "Back" or dismissing the sheet matches neither case. The file then
                    // stays null, and the method returns without touching the photo.
                    var actionResult = await _pageDialogService.DisplayActionSheetAsync("Photo", "Back", "", "Take photo", "Pick from gallery");

                    MediaFile file = null;

                    switch (actionResult)
                    {
                        case "Take photo":
                            // Taking a photo also saves it to the device album. Both sources ask
                            // for quality 80 and the small photo size.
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

                    if (file is null)
                    {
                        IsBusy = false;
                        return;
                    }

                    ImagePath = file.Path;
                    AlbumPath = file.AlbumPath;

                    // The image is copied into ImageBytes with its rotation corrected for external
                    // storage, so the stored bytes hold a copy in memory.
                    using (var ms = new MemoryStream())
                    {
                        using (var rotated = file.GetStreamWithImageRotatedForExternalStorage()) rotated.CopyTo(ms);
                        ImageBytes = ms.ToArray();
                    }

                    // Once a photo exists, the camera icon takes the AccentColor resource.
                    // LoadCloseCall uses the same rule and falls back to white.
                    CameraIconColor = (Color)Application.Current.Resources["AccentColor"];

                    UpdateDisplayImage();
                }

                IsBusy = false;
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                // Any exception from the dialog, navigation or media plugin ends here: it is shown
                // and the busy flag is reset.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns at once while busy, so a double tap cannot save twice. Valid runs first and
        /// makes sure SelectedEventType is not null before its Id is read. The record is saved and
        /// then sent by the LocalId of the saved result, and the page closes after both. If
        /// validation fails, the page stays open and only IsBusy is reset.
        /// </summary>
        private async void Save()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            if (await Valid())
            {
                // MobileReference, ReportId (the report's LocalId) and SiteReportReference tie the
                // record to its report.
                var siteReportCloseCall = new SiteReportCloseCall
                {
                    MobileReference = _siteReport.MobileReference,
                    LocalId = _localId,
                    AlbumPath = AlbumPath,
                    EventTypeId = SelectedEventType.Id,
                    DescriptionOfEvents = DescriptionOfEvents,
                    ImagePath = ImagePath,
                    ImageBytes = ImageBytes,
                    ImmediateAction = ImmediateAction,
                    LightingConditionDaylight = LightingConditionDaylight,
                    LightingConditionNight = LightingConditionNight,
                    LightingConditionArtificial = LightingConditionArtificial,
                    Location = Location,
                    PossibleConsequences = PossibleConsequences,
                    PreventReoccuranceSuggestions = PreventReoccuranceSuggestions,
                    ReportId = _siteReport.LocalId,
                    Reference = _reference,
                    SiteReportReference = _siteReport.Reference
                };

                var result = await _siteReportService.SaveSiteReportCloseCall(siteReportCloseCall);
                await _siteReportService.SendSiteReportCloseCall(result.LocalId);

                await _navigationService.GoBackAsync();
            }

            IsBusy = false;
        }

        /// <summary>
        /// Checks every required field instead of stopping at the first gap, adds one line per
        /// missing field and shows one alert listing them all. For example, a blank Location with
        /// no lighting flag set gives "Location" and "Lighting conditions" on separate lines and
        /// returns false. The photo is not required.
        /// </summary>
        private async Task<bool> Valid()
        {
            var title = "The following information is required.";
            var sb = new StringBuilder();
            bool valid = true;

            if (string.IsNullOrWhiteSpace(Location))
            {
                sb.AppendLine("Location");
                valid = false;
            }

            if (SelectedEventType is null)
            {
                sb.AppendLine("Event type");
                valid = false;
            }

            if (string.IsNullOrWhiteSpace(DescriptionOfEvents))
            {
                sb.AppendLine("Description of events");
                valid = false;
            }

            // Passes when at least one of the three flags is true.
            if (!LightingConditionDaylight && !LightingConditionNight && !LightingConditionArtificial)
            {
                sb.AppendLine("Lighting conditions");
                valid = false;
            }

            if (string.IsNullOrWhiteSpace(PossibleConsequences))
            {
                sb.AppendLine("Possible consequences");
                valid = false;
            }

            if (string.IsNullOrWhiteSpace(ImmediateAction))
            {
                sb.AppendLine("Immediate action");
                valid = false;
            }

            if (string.IsNullOrWhiteSpace(PreventReoccuranceSuggestions))
            {
                sb.AppendLine("Suggestions to prevent reoccurance");
                valid = false;
            }

            if (!valid)
                await _pageDialogService.DisplayAlertAsync(title, sb.ToString(), "OK");

            return valid;
        }

        /// <summary>
        /// A read-only close call closes without asking; otherwise the user must confirm that
        /// unsaved changes will be lost.
        /// </summary>
        private async void Back()
        {
            IsBusy = true;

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
        /// A null close call starts a new one: _localId is reset and the title is built from
        /// today's short date. Title is also the photo message name and Identifier, so it is set
        /// before any photo exchange.
        /// </summary>
        private void LoadCloseCall(SiteReportCloseCall closeCall)
        {
            if (closeCall is null)
            {
                _localId = default;
                Title = $"CC - {DateTime.Now.ToShortDateString()}";

                // For a new close call, the icon color still reflects any ImagePath already held
                // by the view model.
                CameraIconColor = !string.IsNullOrWhiteSpace(ImagePath) ? (Color)Application.Current.Resources["AccentColor"] : Color.White;
                return;
            }

            _localId = closeCall.LocalId;

            // An existing close call uses its Reference as the title, with a read-only suffix when
            // Published.
            if (Published)
                Title = $"{closeCall.Reference} (Readonly)";
            else
                Title = closeCall.Reference;

            Location = closeCall.Location;

            // EventTypes must already be loaded, which is why OnNavigatedTo awaits LoadEventTypes
            // first. An EventTypeId with no match leaves SelectedEventType null, and Valid will
            // then ask for it.
            if (EventTypes != null && EventTypes.Any())
                SelectedEventType = EventTypes.FirstOrDefault(p => p.Id == closeCall.EventTypeId);

            _reference = closeCall.Reference;
            ImagePath = closeCall.ImagePath;
            AlbumPath = closeCall.AlbumPath;
            ImageBytes = closeCall.ImageBytes;
            DescriptionOfEvents = closeCall.DescriptionOfEvents;
            LightingConditionDaylight = closeCall.LightingConditionDaylight;
            LightingConditionNight = closeCall.LightingConditionNight;
            LightingConditionArtificial = closeCall.LightingConditionArtificial;
            PossibleConsequences = closeCall.PossibleConsequences;
            ImmediateAction = closeCall.ImmediateAction;
            PreventReoccuranceSuggestions = closeCall.PreventReoccuranceSuggestions;
            CameraIconColor = !string.IsNullOrWhiteSpace(closeCall.ImagePath) ? (Color)Application.Current.Resources["AccentColor"] : Color.White;
            UpdateDisplayImage();
        }

        /// <summary>
        /// Syncs event types through the service before reading them. They are stored in a new
        /// List, so SetProperty sees a different reference and raises a change.
        /// </summary>
        private async Task LoadEventTypes()
        {
            await _siteReportEventTypeService.SyncEventTypes();

            var eventTypes = await _siteReportEventTypeService.GetEventTypes();
            EventTypes = new List<SiteReportEventType>(eventTypes);
        }

        /// <summary>
        /// Once _siteReport is set, later navigations back to this page, such as from the Photo
        /// page, return at once and keep the current edits.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            IsBusy = true;

            if (_siteReport != null)
            {
                IsBusy = false;
                return;
            }

            if (!parameters.TryGetValue("SiteReport", out SiteReport siteReport))
                return;

            _siteReport = siteReport;
            // The close call is read-only when its report is Complete, when it is Pending or when
            // its Id has a value.
            Published = siteReport.Complete;

            parameters.TryGetValue("CloseCall", out SiteReportCloseCall closeCall);

            if (closeCall != null)
                if (closeCall.Pending || closeCall.Id.HasValue)
                    Published = true;

            // Event types are awaited before LoadCloseCall so that the stored EventTypeId can be
            // matched.
            await LoadEventTypes();
            LoadCloseCall(closeCall);

            IsBusy = false;
        }
    }
}
