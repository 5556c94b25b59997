/*
 * SiteReportSnagService stores snags in local storage and sends them to "SiteReport/Snags". Saving
 * a new snag inserts it to get a LocalId, then writes a reference built from that id and today's
 * date. Sending reads one snag by local id, converts it to a view model and posts it. On a reply
 * it stores the server id and clears Pending; on a null reply or an exception it sets Pending and
 * the retry times, then saves the snag again. SendPendingSiteReportSnags sends each snag flagged
 * Pending in turn.
 */
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels.SiteReport;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class SiteReportSnagService : ServiceBase<SiteReportSnag>, ISiteReportSnagService
    {
        IApiService _apiService { get; }
        IPhotoService _photoService { get; }
        IEventAggregator _eventAggregator { get; }

        public SiteReportSnagService(ILocalStorage localStorage,
            IApiService apiService,
            IPhotoService photoService,
            IEventAggregator eventAggregator)
            : base(localStorage)
        {
            _apiService = apiService;
            _photoService = photoService;
            _eventAggregator = eventAggregator;
        }

        public async Task DeleteSiteReportSnag(SiteReportSnag siteReportSnag)
        {
            await DeleteAsync(siteReportSnag);
        }

        /// <summary>
        /// This selects snags by the ReportId column, which holds the report's local id.
        /// </summary>
        public async Task<List<SiteReportSnag>> GetSiteReportSnags(int reportId)
        {
            return await GetManyAsync(p => p.ReportId == reportId);
        }

        /// <summary>
        /// The insert assigns LocalId, which the reference needs. For LocalId 12 the reference is
        /// "SNAG 12 - " plus today's short date in the current culture. Later saves take the update
        /// path and keep that reference. The returned snag is read back from storage.
        /// </summary>
        public async Task<SiteReportSnag> SaveSiteReportSnag(SiteReportSnag siteReportSnag)
        {
            var localId = 0;
            if (siteReportSnag.LocalId == 0)
            {
                await InsertAsync(siteReportSnag);
                localId = siteReportSnag.LocalId;
                siteReportSnag.Reference = $"SNAG {localId} - {DateTime.Now.ToShortDateString()}";
                await UpdateAsync(siteReportSnag);
            }
            else
            {
                localId = siteReportSnag.LocalId;
                await UpdateAsync(siteReportSnag);
            }

            return await GetAsync(p => p.LocalId == localId);
        }

        /// <summary>
        /// Priority checks the flags in the order Low, Medium, High, and the first one set wins:
        /// Low gives 0, Medium 1, High 2, and none gives -1. A snag with both Medium and High set
        /// is sent as 1. DateTaken is Reported converted to UTC.
        /// </summary>
        private SiteReportSnagsViewModel ConvertToSiteReportSnagInstance(SiteReportSnag siteReportSnag)
        {
            return new SiteReportSnagsViewModel()
            {
                MobileReference = siteReportSnag.MobileReference,
                ProjectId = App.ProjectId,
                SiteReportReference = siteReportSnag.SiteReportReference,
                Reference = siteReportSnag.Reference,
                Location = siteReportSnag.Location,
                DateTaken = siteReportSnag.Reported.ToUniversalTime(),
                Detail = siteReportSnag.SnagDetail,
                ToBeClosedOutBy = siteReportSnag.ToBeClosedOutBy,
                Priority = siteReportSnag.PriorityLow ? 0 : siteReportSnag.PriorityMedium ? 1 : siteReportSnag.PriorityHigh ? 2 : -1,
                Image = siteReportSnag.ImageBytes
            };
        }

        private bool ValidSiteReportSnag(SiteReportSnag siteReportSnag)
        {
            return true;
        }

        /// <summary>
        /// An unknown localId, such as a deleted snag's, sends nothing.
        /// </summary>
        public async Task SendSiteReportSnag(int localId)
        {
            // A snag that is not in storage is simply skipped, with no event published.
            var siteReportSnag = await GetAsync(p => p.LocalId == localId);
            if (siteReportSnag == null)
                return;

            try
            {
                if (ValidSiteReportSnag(siteReportSnag))
                {
                    var siteReportSnagInstance = ConvertToSiteReportSnagInstance(siteReportSnag);

                    var remoteSiteReportSnag = await _apiService.Post<SiteReportSnagsViewModel>(siteReportSnagInstance, "SiteReport/Snags");

                    if (remoteSiteReportSnag == null)
                    {
                        await SyncFailed(siteReportSnag);
                        return;
                    }

                    // The server id is stored in Id, and SyncComplete then saves it with the snag.
                    siteReportSnag.Id = remoteSiteReportSnag.Id;
                    await SyncComplete(siteReportSnag);
                }
                else
                {
                    throw new Exception("Invalid Snag");
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try, including one from the conversion or from
                // SyncComplete's save, leaves the snag pending and is published, not rethrown.
                await SyncFailed(siteReportSnag);
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        /// <summary>
        /// SaveSiteReportSnag takes the update path here, since LocalId is set, so the reference is
        /// kept. Unlike reports, snags have no Complete or Published flag to set.
        /// </summary>
        private async Task SyncComplete(SiteReportSnag siteReportSnag)
        {
            siteReportSnag.Pending = false;
            await SaveSiteReportSnag(siteReportSnag);
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }

        /// <summary>
        /// PendingCreated records only the first failure; LastTried is updated on every attempt.
        /// </summary>
        private async Task SyncFailed(SiteReportSnag siteReportSnag)
        {
            if (!siteReportSnag.PendingCreated.HasValue)
            {
                siteReportSnag.PendingCreated = DateTime.Now;
            }
            siteReportSnag.Pending = true;
            siteReportSnag.LastTried = DateTime.Now;
            await SaveSiteReportSnag(siteReportSnag);
        }

        public async Task<List<SiteReportSnag>> GetPendingSiteReportSnags()
        {
            return await GetManyAsync(p => p.Pending);
        }

        /// <summary>
        /// Snags are sent one at a time; failures are handled inside SendSiteReportSnag, so one
        /// failing snag does not stop the rest.
        /// </summary>
        public async Task SendPendingSiteReportSnags()
        {
            var siteReportSnags = await GetManyAsync(p => p.Pending);
            foreach (var siteReportSnag in siteReportSnags)
            {
                await SendSiteReportSnag(siteReportSnag.LocalId);
            }
        }
    }
}
