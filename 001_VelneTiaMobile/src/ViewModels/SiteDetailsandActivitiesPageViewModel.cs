/*
 * Lets the user choose the site for a daily risk assessment and that site's work activities, then
 * saves both. Each activity sits in one of two lists: WorkActivities holds those still available
 * and SelectedWorkActivities those chosen, and the add and remove taps move an item between them.
 * On arrival the sites are synced and loaded, then the assessment is fetched and its stored site
 * preselected. Setting SelectedSite fires the view model's own PropertyChanged handler, which
 * loads that site's activities and restores the saved choices. Save writes the site onto the
 * assessment, replaces the stored activity links with the chosen list and goes back with the
 * assessment id.
 */
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using VelneTia.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    public class SiteDetailsandActivitiesPageViewModel : ViewModelBase
    {
        private IPageDialogService _pageDialogService { get; }
        private ISiteService _siteService { get; }
        private IDailyRiskAssessmentInstanceService _dailyRiskAssessmentInstanceService { get; }
        private IWorkActivityService _workActivityService { get; }

        public int DailyRiskAssessmentId { get; set; }
        private ObservableCollection<Site> _sites;
        public ObservableCollection<Site> Sites
        {
            get { return _sites; }
            set { SetProperty(ref _sites, value); }
        }

        private Site _selectedSite;
        public Site SelectedSite
        {
            get { return _selectedSite; }
            set { SetProperty(ref _selectedSite, value); }
        }

        private DailyRiskAssessment _selectedDailyRiskAssessment;
        public DailyRiskAssessment SelectedDailyRiskAssessment
        {
            get { return _selectedDailyRiskAssessment; }
            set { SetProperty(ref _selectedDailyRiskAssessment, value); }
        }

        private ObservableCollection<WorkActivityViewModel> _workactivities;
        public ObservableCollection<WorkActivityViewModel> WorkActivities
        {
            get { return _workactivities; }
            set { SetProperty(ref _workactivities, value); }
        }

        private WorkActivityViewModel _selectedWorkActivity;
        public WorkActivityViewModel SelectedWorkActivity
        {
            get { return _selectedWorkActivity; }
            set { SetProperty(ref _selectedWorkActivity, value); }
        }

        /// <summary>
        /// Created here so the site handler, the add tap and Save can use it before any site is
        /// chosen.
        /// </summary>
        private ObservableCollection<WorkActivityViewModel> _selectedWorkActivities;
        public ObservableCollection<WorkActivityViewModel> SelectedWorkActivities
        {
            get { return _selectedWorkActivities; }
            set { SetProperty(ref _selectedWorkActivities, value); }
        }

        #region Commands

        public ICommand TapRemoveActivityCommand { get; set; }

        public ICommand TapAddCommand { get; set; }

        public ICommand SaveCommand { get; set; }       

        public SiteDetailsandActivitiesPageViewModel(INavigationService navigationService,
            IEventAggregator eventAggregator,
            IAuthenticationService authenticationService,
            ISiteService siteService,
            IWorkActivityService workActivityService,
            IDailyRiskAssessmentInstanceService dailyRiskAssessmentInstanceService,
            IPageDialogService pageDialogService)
            : base(navigationService, eventAggregator)
        {
            TapAddCommand = new Command(OnAddTapped);
            SaveCommand = new Command(Save);
            TapRemoveActivityCommand = new Command(TapRemoveActivity);

            SelectedWorkActivities = new ObservableCollection<WorkActivityViewModel>();

            _pageDialogService = pageDialogService;
            _siteService = siteService;
            _workActivityService = workActivityService;
            _dailyRiskAssessmentInstanceService = dailyRiskAssessmentInstanceService;

            // The view model listens to its own changes; only SelectedSite is acted on.
            PropertyChanged += SiteDetailsandActivitiesPageViewModel_PropertyChanged;
        }

        /// <summary>
        /// Choosing a site loads that site's activities and empties the selected list. Those of the
        /// activities already stored for the assessment that belong to the site are then moved from
        /// the available list into the selected one.
        /// </summary>
        private async void SiteDetailsandActivitiesPageViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A null site changes nothing. The handler reads SelectedDailyRiskAssessment.LocalId,
            // so the assessment must be loaded before a site is selected, and OnNavigatedTo does
            // them in that order.
            if (e.PropertyName == "SelectedSite")
            {
                IsBusy = true;
                if (SelectedSite != null)
                {
                    if (WorkActivities != null)
                    {
                        WorkActivities.Clear();
                    }
                    SelectedWorkActivities.Clear();

                    var workActivities = await _workActivityService.GetWorkActivitiesBySite(SelectedSite.Id);
                    WorkActivities = new ObservableCollection<WorkActivityViewModel>(workActivities);

                    var dailyRiskAssessmentWorkActivities = await _workActivityService.GetDailyRiskAssessmentWorkActivitiesByDailyRiskAssessmentId(SelectedDailyRiskAssessment.LocalId);

                    // For example, if the site offers activities 1, 2 and 3 and the assessment
                    // stored links to 2 and 7, activity 2 moves to the selected list, 7 is
                    // skipped, and 1 and 3 stay available.
                    if(dailyRiskAssessmentWorkActivities != null && dailyRiskAssessmentWorkActivities.Any())
                    {
                        foreach (var wa in dailyRiskAssessmentWorkActivities)
                        {
                            // Null if the stored activity does not belong to this site; it is
                            // then left out.
                            var selectedWorkActivity = WorkActivities.FirstOrDefault(p => p.Id == wa.WorkActivityId);
                            if (selectedWorkActivity == null)
                                continue;

                            SelectedWorkActivities.Add(selectedWorkActivity);
                            WorkActivities.Remove(selectedWorkActivity);
                        }
                    }
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Moves the highlighted available activity into the chosen list; with nothing highlighted
        /// the tap does nothing.
        /// </summary>
        private void OnAddTapped()
        {
            if (SelectedWorkActivity == null) return;
            SelectedWorkActivities.Add(SelectedWorkActivity);
            WorkActivities.Remove(SelectedWorkActivity);
        }

        /// <summary>
        /// Moves a chosen activity back to the available list.
        /// </summary>
        private void TapRemoveActivity(object s)
        {
            if (s != null || s is WorkActivityViewModel)
            {
                SelectedWorkActivities.Remove((WorkActivityViewModel)s);
                WorkActivities.Add((WorkActivityViewModel)s);
            }
        }

        #endregion

        /// <summary>
        /// IsBusy is reset on the early return as well, since no later step runs.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            IsBusy = true;

            base.OnNavigatedTo(parameters);

            if (!parameters.TryGetValue<int>("DailyRiskAssessmentId", out int dailyRiskAssessmentId))
            {
                IsBusy = false;
                return;
            }

            DailyRiskAssessmentId = dailyRiskAssessmentId;

            // The sync is awaited before GetSites, so the site list is read only after it
            // finishes.
            await _siteService.SyncSites();

            var sites = await _siteService.GetSites();
            Sites = new ObservableCollection<Site>(sites);

            // Loaded before SelectedSite is set, because setting it runs the handler that reads
            // this assessment's LocalId.
            SelectedDailyRiskAssessment = await _dailyRiskAssessmentInstanceService.GetDailyRiskAssessmentById(DailyRiskAssessmentId);

            // A site is preselected only when the assessment already has one. A site id missing
            // from Sites leaves SelectedSite null.
            if (SelectedDailyRiskAssessment?.SiteId != null)
            {
                SelectedSite = Sites.Where(p => p.Id == SelectedDailyRiskAssessment.SiteId).FirstOrDefault();
            }

            IsBusy = false;
        }

        /// <summary>
        /// Both checks alert and return before anything is written. Saving then updates the
        /// assessment, deletes every stored activity link for its LocalId and adds one link per
        /// chosen activity, so the stored set ends up exactly the chosen list.
        /// </summary>
        public async void Save(object s)
        {
            if (SelectedSite == null)
            {
                await _pageDialogService.DisplayAlertAsync("Oops..", "You must select a site to continue. ", "Ok, Lets do it");
                return;
            }

            if (SelectedWorkActivities.Count == 0)
            {
                await _pageDialogService.DisplayAlertAsync("Oops..", "You must select a work activity to continue. ", "Ok, Lets do it");
                return;
            }

            //Update Daily Risk Assessment with SIte
            SelectedDailyRiskAssessment.SiteId = SelectedSite.Id;
            await _dailyRiskAssessmentInstanceService.UpdateDailyRiskAssessmentInstance(SelectedDailyRiskAssessment);

            //Delete DRA Work Activities
            await _workActivityService.DeleteAllDailyRiskAssessmentWorkActivityByDailyAssessmentId(SelectedDailyRiskAssessment.LocalId);
            //Add to DRA Work Activities Table
            foreach (var wa in SelectedWorkActivities)
            {
                // Each link is keyed by the assessment's LocalId and stores the activity's id and
                // its name.
                DailyRiskAssessmentWorkActivity daWorkActivity = new DailyRiskAssessmentWorkActivity
                {
                    DailyRiskAssessmentId = SelectedDailyRiskAssessment.LocalId,
                    WorkActivityId = wa.Id,
                    Name = wa.Name
                };
                await _workActivityService.UpdateDailyRiskAssessmentWorkActivity(daWorkActivity);
            }

            // Navigation passes DailyRiskAssessmentId, the id this page received, while the stored
            // links use LocalId.
            var parameters = new NavigationParameters { { "DailyRiskAssessmentId", DailyRiskAssessmentId } };
            await _navigationService.GoBackAsync(parameters);
        }
    }
}
