/*
 * Shows the open daily risk assessments and lets the user open, remove or start one. Each
 * navigation to the page reloads the list from the instance service into a new collection.
 * Starting a new assessment is allowed only when the list has loaded and is empty. It then asks
 * for confirmation, stores a new instance stamped with the local start time and App.ProjectId, and
 * navigates to the DailyRiskAssessment page with its LocalId. Tapping an existing item passes the
 * same parameter.
 */
namespace VelneTia.Mobile.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Mobile.Models;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Navigation;
    using Prism.Services;
    using VelneTia.Mobile.Services;
    using Xamarin.Forms;

    public class DailyRiskAssessmentListPageViewModel : ViewModelBase
    {
        private readonly IDailyRiskAssessmentInstanceService _dailyRiskAssessmentInstanceService;
        private readonly IPageDialogService _pageDialogService;
        private ICommand _newDailyRiskAssessmentCommand;
        private ICommand _refreshCommand;
        private ObservableCollection<DailyRiskAssessment> _dailyRiskAssessments;

        public DailyRiskAssessmentListPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IAuthenticationService authenticationService,
            IDailyRiskAssessmentInstanceService dailyRiskAssessmentInstanceService,
            IPageDialogService pageDialogService)
            : base(navigationService, eventAggregator)
        {
            _pageDialogService = pageDialogService;
            _dailyRiskAssessmentInstanceService = dailyRiskAssessmentInstanceService;
            DailyRiskAssessmentClickCommand = new DelegateCommand<object>(OnDailyRiskAssessmentClickCommand);
            TapRemoveDailyRiskAssessmentCommand = new DelegateCommand<DailyRiskAssessment>(OnTapRemoveDailyRiskAssessmentCommand);
            _newDailyRiskAssessmentCommand = new Command(OnNewDailyRiskAssessmentCommand);
            _refreshCommand = new Command(RefreshDailyRiskAssessments);
        }

        public DelegateCommand<object> DailyRiskAssessmentClickCommand { get; }

        public DelegateCommand<DailyRiskAssessment> TapRemoveDailyRiskAssessmentCommand { get; }

        /// <summary>
        /// A null item is ignored. Otherwise the row is removed from the displayed collection
        /// first, then the service delete is called.
        /// </summary>
        private void OnTapRemoveDailyRiskAssessmentCommand(DailyRiskAssessment dailyRiskAssessment)
        {
            if (dailyRiskAssessment != null)
            {
                DailyRiskAssessments.Remove(dailyRiskAssessment);
                _dailyRiskAssessmentInstanceService.DeleteDailyRiskAssessmentInstance(dailyRiskAssessment);
            }
        }

        public ICommand NewDailyRiskAssessmentCommand => _newDailyRiskAssessmentCommand;

        public ICommand RefreshCommand => _refreshCommand;

        public ObservableCollection<DailyRiskAssessment> DailyRiskAssessments
        {
            get => _dailyRiskAssessments;
            set => SetProperty(ref _dailyRiskAssessments, value);
        }

        /// <summary>
        /// A null list means the first load hasn't finished, and any loaded item means one is still
        /// open. Both cases show the same alert and stop, so at most one open assessment can be
        /// started from here.
        /// </summary>
        private async void OnNewDailyRiskAssessmentCommand(object obj)
        {
            if (_dailyRiskAssessments == null || _dailyRiskAssessments.Any())
            {
                await _pageDialogService.DisplayAlertAsync("Add", "Submit previous DRA before creating a new one", "Ok");
                return;
            }

            var result = await _pageDialogService.DisplayAlertAsync("Add", "Would you like to start a new Daily Risk Assessment?", "Yes, go ahead", "No");

            if (result)
            {
                var dailyRiskAssessment = new DailyRiskAssessment
                {
                    StartDateTime = System.DateTime.Now,
                    ProjectId = App.ProjectId
                };

                // LocalId is read after the add call and passed to the next page.
                await _dailyRiskAssessmentInstanceService.AddDailyRiskAssessmentInstance(dailyRiskAssessment);
                await this._navigationService.NavigateAsync("DailyRiskAssessment", new NavigationParameters{
                            {"LocalId", dailyRiskAssessment.LocalId}
                });
            }
        }

        /// <summary>
        /// Taps on anything other than a DailyRiskAssessment do nothing.
        /// </summary>
        private async void OnDailyRiskAssessmentClickCommand(object obj)
        {
            if (obj is DailyRiskAssessment dailyRiskAssessment)
            {
                await this._navigationService.NavigateAsync("DailyRiskAssessment", new NavigationParameters
                {
                    { "LocalId", dailyRiskAssessment.LocalId }
                });
            }
        }

        /// <summary>
        /// RefreshDailyRiskAssessments is async void, so it returns at its first await. IsBusy is
        /// therefore cleared here before the load finishes, and the refresh sets and clears IsBusy
        /// itself.
        /// </summary>
        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            this.IsBusy = true;
            base.OnNavigatedTo(parameters);
            RefreshDailyRiskAssessments(null);
            this.IsBusy = false;
        }

        /// <summary>
        /// The command parameter is ignored, and the whole collection is replaced rather than
        /// updated in place.
        /// </summary>
        private async void RefreshDailyRiskAssessments(object obj)
        {
            this.IsBusy = true;
            var dailyRiskAssessments = await _dailyRiskAssessmentInstanceService.GetOpenDailyRiskAssessments();
            DailyRiskAssessments = new ObservableCollection<DailyRiskAssessment>(dailyRiskAssessments);
            this.IsBusy = false;
        }
    }
}
