/*
 * Offers the activities scheduled on a site report's date that are not yet in that report, and
 * adds the chosen one as an activity instance. The report arrives once as a navigation parameter
 * and is kept in _siteReport, which both Load and Selected need. Later arrivals reuse it and only
 * reload the list. Selecting an activity saves a new instance through the site report service and
 * moves to the instance page with the report and the saved instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    public class AddSiteReportActivityPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Set on the first navigation that carries a "SiteReport" parameter and not replaced
        /// afterwards.
        /// </summary>
        SiteReport _siteReport;
        List<SiteReportActivityDetail> _activities;
        private ISiteReportService _siteReportService { get; }
        private IPageDialogService _pageDialogService { get; }
        public List<SiteReportActivityDetail> Activities
        {
            get => _activities;
            set => SetProperty(ref _activities, value);
        }

        #region Commands
        public DelegateCommand RefreshCommand { get; }
        public DelegateCommand<object> SelectedCommand { get; }
        #endregion
        public AddSiteReportActivityPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            ISiteReportService siteReportService,
            IPageDialogService pageDialogService) 
        : base(navigationService, eventAggregator)
        {
            Title = "Add Activity";
            _siteReportService = siteReportService;
            _pageDialogService = pageDialogService;

            RefreshCommand = new DelegateCommand(Refresh, CanExecute);
            SelectedCommand = new DelegateCommand<object>(Selected);
        }

        private async void Refresh()
        {
            await Load();
        }

        /// <summary>
        /// Needs _siteReport to be set before it runs, because it reads the report's Date and
        /// LocalId.
        /// </summary>
        private async Task Load()
        {
            IsBusy = true;

            var activities = await _siteReportService.GetSiteReportActivitiesForDate(_siteReport.Date);

            if(activities == null)
            {
                // A null activity list from the service shows an empty page.
                Activities = new List<SiteReportActivityDetail>();
            }
            else 
            {
                var activityInstances = await _siteReportService.GetSiteReportActivityInstances(_siteReport.LocalId);
                if(activityInstances == null)
                {
                    // No instance list means nothing to exclude, and the activities keep the
                    // service's order, unsorted.
                    Activities = activities;
                } else
                {
                    // Activities already added to this report, matched by ActivityId, are left
                    // out. Example: activities 1, 2, 3 with an instance for 2 leave 1 and 3, then
                    // sorted by ActivityName.
                    Activities = activities.Where(p => !activityInstances.Select(q => q.ActivityId).Contains(p.ActivityId))
                        .OrderBy(p => p.ActivityName)
                        .ToList();
                }
            }

            IsBusy = false;
            
        }

        private async void Selected(object item)
        {
            var activity = item as SiteReportActivityDetail;
            if(activity is null || !CanExecute())
                return;

            IsBusy = true;

            // A missing unit is stored as an empty string rather than null.
            var unit = activity.Unit is null? string.Empty : activity.Unit;
            
            // Planned starts from the activity's Total and Actual from 0; the report is linked by
            // its LocalId, and a fresh GUID identifies the instance.
            var siteReportActivityInstance = new SiteReportActivityInstance
            {
                DateAdded = DateTime.UtcNow,
                ProjectId = App.ProjectId,
                ActivityId = activity.ActivityId,
                MobileReference = Guid.NewGuid(),
                Name = activity.ActivityName,
                Description = activity.ActivityDescription,
                ReportId = _siteReport.LocalId,
                Planned = activity.Total,
                OwnerId = activity.OwnerId,
                Date = activity.Date,
                Unit = unit,
                Actual = 0
            };

            var returnedSiteReportActivityInstance = await _siteReportService.AddSiteReportActivityInstance(siteReportActivityInstance);
            var parameters = new NavigationParameters();
            parameters.Add("SiteReport", _siteReport);
            parameters.Add("SiteReportActivityInstance", returnedSiteReportActivityInstance);
            // Relative "../" navigation replaces this page with the instance page, which receives
            // both the report and the saved instance.
            await _navigationService.NavigateAsync("../SiteReportActivityInstance", parameters);
            IsBusy = false;
        }
        

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            IsBusy = true;

            // Only the first arrival reads the report; if none is passed, the list stays unloaded
            // and Load is not called.
            if(_siteReport is null)
            {
                if(!parameters.TryGetValue("SiteReport", out SiteReport report))
                {
                    IsBusy = false;
                    return;
                }

                _siteReport = report;
            }

            await Load();
            IsBusy = false;
        }
    }
}
