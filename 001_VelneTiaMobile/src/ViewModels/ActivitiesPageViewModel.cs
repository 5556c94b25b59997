/*
 * Shows the work activities of one daily risk assessment and opens a single activity when one is
 * chosen. OnNavigatedTo reads "DailyRiskAssessmentId", stores it and loads the assessment through
 * the instance service. RefreshActivitiesCommand reloads later using that stored id. Choosing a
 * row navigates to "Activity" with the row's WorkActivityId under "ActivityId".
 * ActivityHazardViewModel is a bindable row, holding a hazard text and a control-measure caption,
 * that ActivityPageViewModel fills.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;

namespace VelneTia.Mobile.ViewModels
{
    public class ActivitiesPageViewModel : ViewModelBase
    {
        #region - Fields -

        /// <summary>
        /// Replaced as a whole on each successful load and never edited in place. Because it is a
        /// plain List, the view sees new data only through the Activities setter's change
        /// notification.
        /// </summary>
        private List<DailyRiskAssessmentWorkActivity> _activities;

        #endregion

        #region - Services -

        private IWorkActivityService _workActivityService { get; }
        private IDailyRiskAssessmentInstanceService _dailyRiskAssessmentInstanceService { get; }

        #endregion

        #region - Public properties -

        public List<DailyRiskAssessmentWorkActivity> Activities
        {
            get => _activities;
            set => SetProperty(ref _activities, value);
        }

        /// <summary>
        /// Stays 0 until OnNavigatedTo receives an id, so a refresh before that asks the service
        /// for assessment 0.
        /// </summary>
        public int DailyRiskAssessmentId { get; set; }

        #endregion

        #region - Commands -

        public DelegateCommand RefreshActivitiesCommand { get; }
        public DelegateCommand<object> ActivitySelectedCommand { get; }

        #endregion

        #region - Constructors -

        public ActivitiesPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IWorkActivityService workActivityService,
            IDailyRiskAssessmentInstanceService dailyRiskAssessmentInstanceService)
            : base(navigationService, eventAggregator)
        {
            Title = "Activities";

            _workActivityService = workActivityService;
            _dailyRiskAssessmentInstanceService = dailyRiskAssessmentInstanceService;

            // Only the refresh command gets the base CanExecute as its can-execute delegate.
            // ActivitySelected calls CanExecute itself when it runs.
            RefreshActivitiesCommand = new DelegateCommand(RefreshActivities, CanExecute);
            ActivitySelectedCommand = new DelegateCommand<object>(ActivitySelected);
        }

        /// <summary>
        /// async void so it can back a DelegateCommand; the load publishes its own errors.
        /// </summary>
        private async void RefreshActivities() => await LoadActivities();

        /// <summary>
        /// If the assessment is not found, the previous Activities list is kept rather than
        /// cleared; a failed lookup is published as an ExceptionEvent.
        /// </summary>
        private async Task LoadActivities()
        {
            IsBusy = true;

            try
            {
                var assessment = await _dailyRiskAssessmentInstanceService.GetDailyRiskAssessmentById(DailyRiskAssessmentId);

                if (assessment != null)
                {
                    Activities = assessment.DailyRiskAssessmentWorkActivities;
                }
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }

            // Placed after the try/catch, so IsBusy is cleared both after a successful load and
            // after a published exception.
            IsBusy = false;
        }

        private async void ActivitySelected(object item)
        {
            // The pattern match ignores null and any item that is not a work activity row.
            if (item is DailyRiskAssessmentWorkActivity activity && CanExecute())
            {
                IsBusy = true;

                var parameters = new NavigationParameters
                {
                    { "ActivityId", activity.WorkActivityId }
                };

                // IsBusy stays set until the navigation task completes.
                await _navigationService.NavigateAsync("Activity", parameters);

                IsBusy = false;
            }
        }

        #endregion

        #region - Methods -

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Without the id parameter nothing is loaded, and Activities keeps whatever it held
            // before.
            if (parameters.TryGetValue("DailyRiskAssessmentId", out int id))
            {
                DailyRiskAssessmentId = id;
                await LoadActivities();
            }
        }

        #endregion
    }

    /// <summary>
    /// Row model for one hazard on the activity page. Both properties raise change notifications,
    /// so captions set after the rows are bound still show up.
    /// </summary>
    public class ActivityHazardViewModel : Prism.Mvvm.BindableBase
    {
        #region - Fields -

        private string _hazard;
        private string _controlMeasureTitle;

        #endregion

        #region - Public properties -

        public string Hazard
        {
            get => _hazard;
            set => SetProperty(ref _hazard, value);
        }

        public string ControlMeasureTitle
        {
            get => _controlMeasureTitle;
            set => SetProperty(ref _controlMeasureTitle, value);
        }

        #endregion
    }
}
