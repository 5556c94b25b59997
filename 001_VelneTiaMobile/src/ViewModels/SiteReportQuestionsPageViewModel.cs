/*
 * Loads and saves the question answers of one site report. On navigation it takes the "SiteReport"
 * parameter, marks the page read-only when the report is complete, syncs questions, and then
 * builds one SiteReportQuestionAnswerViewModel per stored answer. If no answers are stored, it
 * builds one per question from the question service instead. It also handles "ShowPhoto" messages
 * from those rows by opening the Photo page with a read-only flag. Save writes the location onto
 * the report, updates it, saves every row, and goes back.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    public class SiteReportQuestionsPageViewModel : ViewModelBase
    {
        #region Backing Variables

        SiteReport _siteReport;
        ObservableCollection<SiteReportQuestionAnswerViewModel> _questions;
        bool _published;
        string _location;

        #endregion

        #region Services

        ISiteReportService _siteReportService { get; }
        IPageDialogService _pageDialogService { get; }
        ISiteReportQuestionService _siteReportQuestionService { get; }

        #endregion

        #region Properties

        public ObservableCollection<SiteReportQuestionAnswerViewModel> Questions
        {
            get { return _questions; }
            set { SetProperty(ref _questions, value); }
        }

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

        #endregion

        #region Commands

        public DelegateCommand CancelCommand { get; }
        public DelegateCommand SaveCommand { get; }

        #endregion
        #region Constructor

        public SiteReportQuestionsPageViewModel(INavigationService navigationService,
                                                  IEventAggregator eventAggregator,
                                                  ISiteReportService siteReportService,
                                                  IPageDialogService pageDialogService,
                                                  ISiteReportQuestionService siteReportQuestionService) : base(navigationService, eventAggregator)
        {
            Title = "Questions";
            _siteReportService = siteReportService;
            _pageDialogService = pageDialogService;
            _siteReportQuestionService = siteReportQuestionService;
            CancelCommand = new DelegateCommand(Cancel, CanExecute);
            SaveCommand = new DelegateCommand(Save, CanExecute);
            // Subscribing in the constructor lets photo requests from rows be handled before any
            // report has loaded.
            SubscribeMessenger();
        }

        #endregion

        #region Messenger

        void SubscribeMessenger()
        {
            UnsubscribeMessenger();

            MessagingCenter.Subscribe<PhotoPath>(this, "ShowPhoto", (photoPath) =>
            {
                // A completed report opens the viewer read-only, so its photo cannot be changed
                // there.
                photoPath.Readonly = Published;

                var parameters = new NavigationParameters
                {
                    { "PhotoPath", photoPath }
                };

                // Modal and animated navigation to "Photo". It is not awaited, so the message
                // handler returns at once.
                _navigationService.NavigateAsync("Photo", parameters, true, true);
            });
        }

        void UnsubscribeMessenger()
        {
            MessagingCenter.Unsubscribe<PhotoPath>(this, "ShowPhoto");
        }

        #endregion
        #region Private Methods
        async void Cancel()
        {
            // A completed report has no unsaved edits, so the page goes back without asking.
            if (Published)
            {
                await _navigationService.GoBackAsync();
            }
            else
            {
                var answer = await _pageDialogService.DisplayAlertAsync("Cancel", "Any unsaved progress will be lost, do you wish to continue?", "Yes", "No");

                // Only "Yes" leaves the page; "No" keeps the user on it.
                if (answer)
                {
                    await _navigationService.GoBackAsync();
                }
            }
        }

        async void Save()
        {
            // Location is the only report field edited here. It is copied before the update, then
            // the report is saved, then the rows, and only then does the page go back.
            _siteReport.Location = Location;
            await _siteReportService.UpdateSiteReport(_siteReport);
            // The row view models themselves are handed to the service as the answers to save.
            await _siteReportService.SaveSiteReportQuestionAnswers(Questions.ToList());
            await _navigationService.GoBackAsync();
        }

        private async Task LoadQuestions()
        {
            IsBusy = true;
            // A fresh collection on each load means a reload replaces the rows rather than
            // appending to them.
            Questions = new ObservableCollection<SiteReportQuestionAnswerViewModel>();

            var siteReportQuestionAnswers = await _siteReportService.GetSiteReportQuestionAnswers(_siteReport.LocalId);

            // Stored answers take precedence. Example: a report with 3 saved answers gets 3 rows
            // from them, and the question service is not consulted.
            if (siteReportQuestionAnswers != null && siteReportQuestionAnswers.Any())
            {
                PopulateQuestionsFromAnswers(siteReportQuestionAnswers);
            } else
            {
                await PopulateQuestionsFromApi();
            }

            IsBusy = false;
        }

        /// <summary>
        /// Rows keep the answer's LocalId as Id. The camera icon turns accent when a photo path
        /// exists, and the time button text turns accent when notes exist.
        /// </summary>
        void PopulateQuestionsFromAnswers(System.Collections.Generic.List<SiteReportAnswer> answers)
        {
            foreach (var item in answers)
            {
                Questions.Add(new SiteReportQuestionAnswerViewModel(_pageDialogService)
                {
                    Id = item.LocalId,
                    ReportId = _siteReport.LocalId,
                    Published = Published,
                    Question = item.Question,
                    Notes = item.Notes,
                    Time = item.Time,
                    ImagePath = item.ImagePath,
                    AlbumPath = item.AlbumPath,
                    ImageBytes = item.ImageBytes,
                    MainOpacity = 1,
                    CameraIconColor = !string.IsNullOrWhiteSpace(item.ImagePath) ? (Color)Application.Current.Resources["AccentColor"] : Color.White,
                    TimeButtonTextColor = string.IsNullOrWhiteSpace(item.Notes) ? Color.White : (Color)Application.Current.Resources["AccentColor"],
                });
            }
        }

        async Task PopulateQuestionsFromApi()
        {
            var apiQuestions = await _siteReportQuestionService.GetSiteReportQuestions();

            if (apiQuestions != null && apiQuestions.Any())
            {
                foreach (var item in apiQuestions)
                {
                    // New rows have Id 0, a zero time shown as "00:00", and white icons.
                    Questions.Add(new SiteReportQuestionAnswerViewModel(_pageDialogService)
                    {
                        ReportId = _siteReport.LocalId,
                        Published = Published,
                        Question = item.Text,
                        Time = new System.TimeSpan(),
                        CameraIconColor = Color.White,
                        TimeButtonTextColor = Color.White,
                        MainOpacity = 1
                    });
                }
            }
        }

        #endregion

        #region Overrides

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Without a "SiteReport" parameter nothing loads, and Questions stays null.
            if (parameters.TryGetValue<SiteReport>("SiteReport", out var siteReport))
            {
                _siteReport = siteReport;
                Published = siteReport.Complete;
                Location = siteReport.Location;

                if (Published)
                {
                    Title = "Questions (Readonly)";
                }

                // The sync is awaited first, so any fallback to the question service runs after
                // it.
                await _siteReportQuestionService.SyncSiteReportQuestions();
                await LoadQuestions();
            }
        }

        #endregion
    }
}
