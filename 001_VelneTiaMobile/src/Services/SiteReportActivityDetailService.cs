/*
 * Keeps the device's activity detail rows for today, the signed-in user and the current project in
 * step with the server, and passes changes on to the activity instance rows held by
 * SiteReportActivityInstanceService. The sync fetches the server list for today's UTC date and
 * removes any local row of today the server no longer lists, together with all its instances. It
 * then updates or inserts each server row; an update also rewrites the planned total, unit, name
 * and description of that activity's instances. The remaining methods read, delete or bulk-insert
 * rows in local storage without calling the API.
 */
using Prism.Events;
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels.Pva;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class SiteReportActivityDetailService : ServiceBase<VelneTia.Mobile.Models.SiteReportActivityDetail>, ISiteReportActivityDetailService
    {
        IEventAggregator _eventAggregator { get; }
        ILastSyncService _lastSyncService { get; }
        SiteReportActivityInstanceService _siteReportActivityInstanceService { get; }
        IApiService _apiService { get; }

        public SiteReportActivityDetailService(
            ILocalStorage localStorage,
            IApiService apiService,
            IEventAggregator eventAggregator,
            ILastSyncService lastSyncService, SiteReportActivityInstanceService siteReportActivityInstanceService)
            : base(localStorage)
        {
            _eventAggregator = eventAggregator;
            _lastSyncService = lastSyncService;
            _apiService = apiService;
            _siteReportActivityInstanceService = siteReportActivityInstanceService;
        }

        public async Task SyncSiteReportActivityDetails()
        {
            try
            {
                var siteReportActivities = new List<ActivityMobileDetailViewModel>();
                // Guid.Parse throws a FormatException if App.UserId is not a GUID; the catch below
                // publishes it and nothing is synced.
                var userid = Guid.Parse(App.UserId);

                DateTime dateToday = DateTime.UtcNow;

                dateToday = dateToday.Date;

                // The date is sent in the sortable "s" form of midnight UTC, with its colons
                // escaped by Uri.EscapeDataString so the value stays one query parameter.
                string date = Uri.EscapeDataString(dateToday.ToString("s"));

                siteReportActivities = await _apiService.Get<List<ActivityMobileDetailViewModel>>($"Activity/Detail/Mobile?date={date}&owner={App.UserId}&projectId={App.ProjectId}");

                // A null reply ends the sync without touching local rows and without publishing
                // SyncSuccessEvent.
                if (siteReportActivities == null)
                    return;

                // An empty server list clears today's detail rows and the matching instance rows
                // for this user and project, so the lookup below then finds nothing to prune.
                if (!siteReportActivities.Any())
                {
                    await DeleteManyAsync(p => p.OwnerId == userid && p.ProjectId == App.ProjectId && p.Date == DateTime.UtcNow.Date);
                    await _siteReportActivityInstanceService.DeleteManyAsync(p => p.OwnerId == userid && p.ProjectId == App.ProjectId && p.Date == DateTime.UtcNow.Date);
                }

                var localActivities = await GetManyAsync(p => p.OwnerId == userid && p.ProjectId == App.ProjectId && p.Date == DateTime.UtcNow.Date);

                foreach (var localActivity in localActivities)
                {
                    // A local row whose ActivityId is absent from the server list is removed, and
                    // every instance of that activity goes with it, whatever its report or date.
                    if (!siteReportActivities.Where(p => p.Id == localActivity.ActivityId).Any())
                    {
                        await DeleteAsync(localActivity);
                        await _siteReportActivityInstanceService.DeleteSiteReportActivityInstance(localActivity.ActivityId);
                    }
                }

                foreach (var serverSiteReportActivity in siteReportActivities)
                {
                    // Matches today's row of the activity, as the local list above; a row of an
                    // earlier day is left as it is.
                    var localSiteReportActivity = await GetAsync(p => p.ActivityId == serverSiteReportActivity.Id && p.OwnerId == userid && p.ProjectId == App.ProjectId && p.Date == DateTime.UtcNow.Date);

                    if (localSiteReportActivity != null)
                    {
                        localSiteReportActivity.Total = serverSiteReportActivity.Total;
                        localSiteReportActivity.Unit = serverSiteReportActivity.Unit;
                        localSiteReportActivity.Actual = serverSiteReportActivity.Actual;
                        localSiteReportActivity.ActivityName = serverSiteReportActivity.ActivityName;
                        localSiteReportActivity.ActivityDescription = serverSiteReportActivity.ActivityDescription;

                        await UpdateAsync(localSiteReportActivity);


                        //Update Instances with new data
                        var instances = await _siteReportActivityInstanceService.GetSiteReportActivityInstancesByActivityId(localSiteReportActivity.ActivityId);

                        foreach (var instance in instances)
                        {
                            // UpdateSiteReportActivityInstance also sets PendingUpdate, so each
                            // refreshed instance is queued to be sent back on the next pending
                            // send. All instances of the activity are touched, not only today's.
                            instance.Planned = serverSiteReportActivity.Total;
                            instance.Unit = serverSiteReportActivity.Unit;
                            instance.Name = serverSiteReportActivity.ActivityName;
                            instance.Description = serverSiteReportActivity.ActivityDescription;
                            await _siteReportActivityInstanceService.UpdateSiteReportActivityInstance(instance);
                        }
                    }
                    else
                    {
                        // A new row takes its Date, ProjectId and OwnerId from the server record,
                        // not from today's date or the app's values.
                        await InsertAsync(new SiteReportActivityDetail()
                        {
                            ActivityId = serverSiteReportActivity.Id,
                            Date = serverSiteReportActivity.Date,
                            ProjectId = serverSiteReportActivity.ProjectId,
                            Total = serverSiteReportActivity.Total,
                            Unit = serverSiteReportActivity.Unit,
                            Actual = serverSiteReportActivity.Actual,
                            OwnerId = serverSiteReportActivity.OwnerId,
                            ActivityName = serverSiteReportActivity.ActivityName,
                            ActivityDescription = serverSiteReportActivity.ActivityDescription
                        });
                    }
                }

                // Reached only when the reply was non-null and every local write finished without
                // throwing.
                SyncComplete();
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }

        }

        public async Task<List<SiteReportActivityDetail>> GetSiteReportDetailsForDate(DateTime date)
        {
            var userid = Guid.Parse(App.UserId);

            // Compares against date.Date, so any time part of the argument is dropped; rows of
            // every project for the current user are returned.
            return await GetManyAsync(p => p.Date == date.Date && p.OwnerId == userid);
        }

        public async Task DeleteSiteReportActivityDetailsForActivity(int activityId)
        {
            // Removes the activity's rows for every owner, project and date; its instance rows are
            // left as they are.
            await DeleteManyAsync(p => p.ActivityId == activityId);
        }

        public async Task CreateMany(List<SiteReportActivityDetail> details)
        {
            await InsertAllAsync(details);
        }

        private void SyncComplete()
        {
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }
    }
}
