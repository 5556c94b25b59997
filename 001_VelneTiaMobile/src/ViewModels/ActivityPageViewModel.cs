/*
 * Loads one work activity by "ActivityId" and shows its hazards, the keys of
 * HazardControlMeasures, as ActivityHazardViewModel rows, each captioned with its count of control
 * measures. The user can remove rows, open a hazard's control measures, open the add-hazards page,
 * or save. LoadActivity stores the loaded activity in WorkActivity, and every command then reads
 * that shared state, so the commands depend on a successful load first. Save sends the remaining
 * rows to the hazard service as Hazard objects and then navigates back. ShowOverlay tracks whether
 * SelectedHazards is empty and is recomputed when the collection is replaced or a row is removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;

namespace VelneTia.Mobile.ViewModels
{
    public class ActivityPageViewModel : ViewModelBase
    {
        #region - Fields -

        private ObservableCollection<ActivityHazardViewModel> _selectedHazards;

        #endregion

        #region - Services -

        private IDailyRiskAssessmentWorkActivityService _dailyRiskAssessmentWorkActivityService { get; }
        private IHazardService _hazardService { get; }

        #endregion

        #region - Public Properties -

        public ObservableCollection<ActivityHazardViewModel> SelectedHazards
        {
            get => _selectedHazards;
            set => SetProperty(ref _selectedHazards, value);
        }

        /// <summary>
        /// Set only by LoadActivity. HazardSelected, Save, AddHazard and SetControlMeasuresTitle
        /// dereference it without a null check.
        /// </summary>
        private DailyRiskAssessmentWorkActivity WorkActivity { get; set; }

        #endregion

        #region - Commands -

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand AddHazardCommand { get; }
        public DelegateCommand<Object> HazardSelectedCommand { get; }
        public DelegateCommand<Object> RemoveHazardSelectedCommand { get; }

        #endregion

        #region - Constructors -

        public ActivityPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IHazardService hazardService,
            IDailyRiskAssessmentWorkActivityService dailyRiskAssessmentWorkActivityService)
            : base(navigationService, eventAggregator)
        {
            _hazardService = hazardService;
            _dailyRiskAssessmentWorkActivityService = dailyRiskAssessmentWorkActivityService;

            SaveCommand = new DelegateCommand(Save, CanExecute);
            AddHazardCommand = new DelegateCommand(AddHazard, CanExecute);
            HazardSelectedCommand = new DelegateCommand<Object>(HazardSelected);
            RemoveHazardSelectedCommand = new DelegateCommand<Object>(RemoveHazardSelected);
        }

        private async void HazardSelected(object item)
        {
            if (item is ActivityHazardViewModel hazard && CanExecute())
            {
                IsBusy = true;

                // Finds the first entry whose key equals the row's hazard text. If the matched
                // value is null, the parameters below send an empty list in its place.
                var selected = WorkActivity.HazardControlMeasures.FirstOrDefault(p => p.Key == hazard.Hazard);

                var parameters = new NavigationParameters
                {
                    { "ActivityId", WorkActivity.WorkActivityId },
                    { "HazardQuestion", hazard.Hazard },
                    { "ControlMeasures", selected.Value ?? new List<string>() }
                };

                await _navigationService.NavigateAsync("ControlMeasures", parameters);

                IsBusy = false;
            }
        }

        /// <summary>
        /// Removes the first row with the same hazard text from SelectedHazards only. WorkActivity
        /// is not changed, so the removal is persisted only when Save sends the remaining rows.
        /// </summary>
        private void RemoveHazardSelected(object item)
        {
            if (item is ActivityHazardViewModel hazard && CanExecute())
            {
                IsBusy = true;

                if (!string.IsNullOrWhiteSpace(hazard.Hazard)
                    && SelectedHazards != null
                    && SelectedHazards.Any())
                {
                    var selected = SelectedHazards.FirstOrDefault(p => p.Hazard == hazard.Hazard);

                    if (selected != null)
                        SelectedHazards.Remove(selected);
                }

                // Removing from the ObservableCollection does not replace the property, so
                // OnPropertyChanged does not fire for SelectedHazards. The overlay is therefore
                // recomputed here.
                UpdateOverlayDisplay();

                IsBusy = false;
            }
        }

        private async void Save()
        {
            IsBusy = true;

            var valid = await ValidForm();

            if (valid)
            {
                // Each Hazard carries only the activity id and the hazard text. The rows'
                // control-measure data is not part of what is sent.
                await _hazardService.AddHazardsByActivity(
                    WorkActivity.WorkActivityId,
                    new List<Hazard>(
                        SelectedHazards.Select(p =>
                            new Hazard()
                            {
                                ActivityId = WorkActivity.WorkActivityId,
                                HazardQuestion = p.Hazard
                            })
                        ));

                await _navigationService.GoBackAsync(); //teturn back to activities
            }

            IsBusy = false;
        }

        private async void AddHazard()
        {
            IsBusy = true;

            // Sends the hazard keys already on the activity. When HazardControlMeasures is null,
            // an empty list is sent instead.
            var parameters = new NavigationParameters
            {
                { "ActivityId", WorkActivity.WorkActivityId },
                { "Hazards", WorkActivity.HazardControlMeasures?.Select(p => p.Key).ToList() ?? new List<string>() }
            };

            await _navigationService.NavigateAsync("AddHazards", parameters);

            IsBusy = false;
        }

        #endregion

        #region - Methods -

        /// <summary>
        /// Returns true unconditionally, so the check in Save passes on every call.
        /// </summary>
        private async Task<bool> ValidForm()
        {
            return true;
        }
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Without an "ActivityId" parameter the page loads nothing, and WorkActivity stays
            // null.
            if (parameters.TryGetValue("ActivityId", out int activityId))
            {
                await LoadActivity(activityId);
            }
        }

        private async Task LoadActivity(int activityId)
        {
            IsBusy = true;

            // When the service returns null, Title, WorkActivity and the rows all keep their
            // previous values.
            var activity = await _dailyRiskAssessmentWorkActivityService.GetDailyRiskAssessmentWorkActivity(activityId);

            if (activity != null)
            {
                Title = activity.Name;
                WorkActivity = activity;

                // Builds one row per key, in the map's enumeration order, or an empty collection
                // when the map is null. Assigning the property raises OnPropertyChanged, which
                // updates the overlay.
                SelectedHazards = activity.HazardControlMeasures == null
                    ? new ObservableCollection<ActivityHazardViewModel>()
                    : new ObservableCollection<ActivityHazardViewModel>(
                     activity.HazardControlMeasures.Select(p => new ActivityHazardViewModel()
                     {
                         Hazard = p.Key
                     }));

                SetControlMeasuresTitle();
            }

            IsBusy = false;
        }

        /// <summary>
        /// Example: a hazard whose entry holds 3 measures gets "Control Measures  (3)", and a null
        /// value gives "(0)". The loop assumes every row's text is still a key in WorkActivity,
        /// which holds right after LoadActivity.
        /// </summary>
        private void SetControlMeasuresTitle()
        {
            foreach (var hazard in SelectedHazards)
            {
                var selected = WorkActivity.HazardControlMeasures.FirstOrDefault(p => p.Key == hazard.Hazard);
                hazard.ControlMeasureTitle = $"Control Measures  ({selected.Value?.Count ?? 0})";
            }
        }

        private bool _showOverlay;
        public bool ShowOverlay
        {
            get => _showOverlay;
            set => SetProperty(ref _showOverlay, value);
        }

        /// <summary>
        /// Hooks property changes so that replacing SelectedHazards always recomputes the overlay.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == nameof(SelectedHazards))
                UpdateOverlayDisplay();
        }

        /// <summary>
        /// True when there is no collection or it has no rows. Example: removing the last hazard
        /// sets it to true.
        /// </summary>
        private void UpdateOverlayDisplay() => ShowOverlay = SelectedHazards == null || !SelectedHazards.Any();

        #endregion
    }
}
