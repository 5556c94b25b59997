/*
 * Stores the user's recorded activity entries locally and pushes edits to the server through a
 * single PendingUpdate flag. Any change made through UpdateSiteReportActivityInstance sets the
 * flag. A send PUTs the entry and clears the flag only when the server returns a result; a failed
 * or throwing send keeps the flag set and stamps the first-failure and last-attempt times.
 * SendPendingSiteReportActivityInstances walks the flagged entries in turn. Linking a report's
 * entries to the server report id also goes through the flagging update, so they are resent
 * carrying that id.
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
    public class SiteReportActivityInstanceService : ServiceBase<VelneTia.Mobile.Models.SiteReportActivityInstance>, ISiteReportActivityInstanceService
    {

        IApiService _apiService { get; }
        IEventAggregator _eventAggregator { get; }
        ILastSyncService _lastSyncService { get; }


        public SiteReportActivityInstanceService(
            ILocalStorage localStorage,
            IApiService apiService,
            IEventAggregator eventAggregator,
            ILastSyncService lastSyncService)
            : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _lastSyncService = lastSyncService;

        }

        public async Task<List<SiteReportActivityInstance>> GetSiteReportActivityInstances(int reportId)
        {
            return await GetManyAsync(p => p.ReportId == reportId);
        }

        public async Task<List<SiteReportActivityInstance>> GetSiteReportActivityInstancesByActivityId(int activityId)
        {
            return await GetManyAsync(p => p.ActivityId == activityId);
        }

        public async Task<List<SiteReportActivityInstance>> GetSiteReportActivityInstancesForToday(int reportId)
        {
            // Loads every entry of the report and filters in memory by DateAdded against the
            // device's local date, not the UTC date the detail sync uses.
            List<SiteReportActivityInstance> todaysInstances = (await GetSiteReportActivityInstances(reportId)).Where(p => p.DateAdded.Date == DateTime.Now.Date).ToList();

            return todaysInstances;
        }

        public async Task<SiteReportActivityInstance> AddSiteReportActivityInstance(SiteReportActivityInstance siteReportActivityInstance)
        {
            await InsertAsync(siteReportActivityInstance);

            // Returns the row read back from storage by LocalId after the insert, or null if no
            // row has that LocalId.
            return await GetAsync(p => p.LocalId == siteReportActivityInstance.LocalId);
        }

        public async Task DeleteSiteReportActivityInstance(SiteReportActivityInstance siteReportActivityInstance)
        {
            await DeleteAsync(siteReportActivityInstance);
        }

        public async Task DeleteSiteReportActivityInstance(int siteReportActivityInstanceActivityDetailId)
        {
            // Despite the parameter name, rows are matched on ActivityId, so every entry of that
            // activity is removed across all reports and dates.
            await DeleteManyAsync(p => p.ActivityId == siteReportActivityInstanceActivityDetailId);
        }

        public async Task<SiteReportActivityInstance> UpdateSiteReportActivityInstance(SiteReportActivityInstance siteReportActivityInstance)
        {
            // Because the flag is set here, any edit queues the entry for the next pending send,
            // including the server-driven refresh done by the detail sync.
            siteReportActivityInstance.PendingUpdate = true;

            await UpdateAsync(siteReportActivityInstance);

            return await GetAsync(p => p.LocalId == siteReportActivityInstance.LocalId);
        }

        public async Task SendPendingSiteReportActivityInstances()
        {
            var pending = await GetManyAsync(p => p.PendingUpdate);

            foreach (var siteReportActivityInstance in pending)
            {
                // Each entry is re-read by LocalId and sent in turn; a failure inside one send is
                // caught there and re-flags that entry, so the loop goes on to the next.
                await SyncSiteReportActivityInstance(siteReportActivityInstance.LocalId);
            }
        }

        public async Task SyncSiteReportActivityInstance(int localId)
        {
            var siteReportActivityInstance = await GetAsync(p => p.LocalId == localId);
            // An unknown localId, such as a deleted entry's, sends nothing.
            if (siteReportActivityInstance == null)
                return;

            try
            {
                var viewmodel = ConvertToSiteReportActivityDetailViewModel(siteReportActivityInstance);

                var serverSiteReportInstance = await _apiService.Put<UpdateActivityMobileDetailViewModel>(viewmodel, $"Activity/Detail/Mobile");

                // A null reply counts as a failure, and the entry stays flagged for the next
                // pending send.
                if (serverSiteReportInstance == null)
                {
                    await SyncFailed(siteReportActivityInstance);
                    return;
                }

                await SyncComplete(siteReportActivityInstance);
            }
            catch (Exception ex)
            {

                await SyncFailed(siteReportActivityInstance);

                // The failure state is saved before the exception is published, so PendingUpdate
                // and LastTried are stored before listeners hear of the error.
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        private ActivityMobileDetailViewModel ConvertToSiteReportActivityDetailViewModel(SiteReportActivityInstance siteReportActivityInstance)
        {
            // Both ActivityId and Id carry the entry's ActivityId. SiteReportInstanceId carries
            // SiteReportServerInstanceId, which
            // UpdateSiteReportActivityInstancesWithActualSiteReportId fills in once the report has
            // a server id.
            var update =  new UpdateActivityMobileDetailViewModel()
            {
                ActivityId = siteReportActivityInstance.ActivityId,
                Id = siteReportActivityInstance.ActivityId,
                ProjectId = siteReportActivityInstance.ProjectId,
                Date = siteReportActivityInstance.Date,
                Actual = siteReportActivityInstance.Actual,
                SiteReportInstanceId=siteReportActivityInstance.SiteReportServerInstanceId,
                Reason = siteReportActivityInstance.Reason,

            };

            return update;
        }

        private async Task SyncComplete(SiteReportActivityInstance siteReportActivityInstance)
        {
            siteReportActivityInstance.PendingUpdate = false;

            // Saved through UpdateAsync directly, because going through
            // UpdateSiteReportActivityInstance would set PendingUpdate straight back to true.
            await UpdateAsync(siteReportActivityInstance);

            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }

        private async Task SyncFailed(SiteReportActivityInstance siteReportActivityInstance)
        {
            // PendingCreated records the first failure only; later failures update only LastTried.
            if (!siteReportActivityInstance.PendingCreated.HasValue)
                siteReportActivityInstance.PendingCreated = DateTime.Now;

            siteReportActivityInstance.PendingUpdate = true;
            siteReportActivityInstance.LastTried = DateTime.Now;

            await UpdateAsync(siteReportActivityInstance);
        }

        public async Task<List<SiteReportActivityInstance>> GetPendingSiteReportActivityInstances()
        {
            return await GetManyAsync(p => p.PendingUpdate);
        }

        public async Task UpdateSiteReportActivityInstancesWithActualSiteReportId(int LocalSiteReportId, int? ServerSiteReportId)
        {
            // A null server id leaves every entry untouched. Otherwise each entry of the local
            // report gets the id and is flagged through UpdateSiteReportActivityInstance, so the
            // next pending send carries it.
            if (ServerSiteReportId.HasValue)
            {
                var siteReportActivityInstances = await GetManyAsync(p => p.ReportId == LocalSiteReportId);

                foreach (var siteReportActivityInstance in siteReportActivityInstances)
                {
                    siteReportActivityInstance.SiteReportServerInstanceId = ServerSiteReportId;

                    await UpdateSiteReportActivityInstance(siteReportActivityInstance);
                }
            }
        }
    }
}
