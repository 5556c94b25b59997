/*
 * Stores site report resources locally and pushes them to the server one at a time, with a pending
 * flag on those not yet accepted. A send loads a resource by LocalId, converts it to the API view
 * model and posts it. A response supplies the server Id and clears Pending, while a null response
 * or an exception marks the resource pending with its retry times. Both outcomes are saved through
 * SaveSiteReportResource, and the pending sender retries every pending row in turn.
 */
namespace VelneTia.Mobile.Services
{
    using Prism.Events;
    using VelneTia.Mobile.Events;
    using VelneTia.Mobile.Helpers;
    using VelneTia.Mobile.Models;
    using VelneTia.ViewModels.SiteReport;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class SiteReportResourceService : ServiceBase<SiteReportResource>, ISiteReportResourceService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }

        public SiteReportResourceService(ILocalStorage localStorage, IApiService apiService, IEventAggregator eventAggregator) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
        }

        public async Task DeleteSiteReportResource(SiteReportResource siteReportResource)
        {
            await DeleteAsync(siteReportResource);
        }

        public async Task<List<SiteReportResource>> GetSiteReportResources(int reportId)
        {
            return await GetManyAsync(p => p.ReportId == reportId);
        }

        public async Task<SiteReportResource> SaveSiteReportResource(SiteReportResource siteReportResource)
        {
            int localId = 0;

            // LocalId 0 means the resource is not stored yet. After the insert the reference is
            // built from the LocalId the object then carries; for example, 12 gives "Resource 12 -
            // " plus today's short date, which a second update stores.
            if (siteReportResource.LocalId == 0)
            {
                await InsertAsync(siteReportResource);
                localId = siteReportResource.LocalId;
                siteReportResource.Reference = $"Resource {localId} - {DateTime.Now.ToShortDateString()}";
                await UpdateAsync(siteReportResource);
            }
            else
            {
                localId = siteReportResource.LocalId;
                await UpdateAsync(siteReportResource);
            }

            // Returns the row re-read by LocalId rather than the argument, so the caller gets what
            // storage holds after the write.
            return await GetAsync(p => p.LocalId == localId);
        }

        private SiteReportResourcesViewModel ConvertToSiteReportResourceInstance(SiteReportResource siteReportResource)
        {
            // ProjectId comes from App.ProjectId at send time, not from the resource, and the Id,
            // LocalId and pending fields are not sent.
            return new SiteReportResourcesViewModel
            {
                MobileReference = siteReportResource.MobileReference,
                ProjectId = App.ProjectId,
                SiteReportReference = siteReportResource.SiteReportReference,
                Reference = siteReportResource.Reference,
                Actual = siteReportResource.Actual,
                Planned = siteReportResource.Planned,
                Description = siteReportResource.Description,
                Reason = siteReportResource.Reason,
            };
        }

        private bool ValidSiteReportResource(SiteReportResource siteReportResource)
        {
            return true;
        }

        public async Task SendSiteReportResource(int localId)
        {
            var siteReportResource = await GetAsync(p => p.LocalId == localId);
            // An unknown localId, such as a deleted resource's, sends nothing.
            if (siteReportResource == null)
                return;

            try
            {
                if (ValidSiteReportResource(siteReportResource))
                {
                    SiteReportResourcesViewModel siteReportResourceInstance = ConvertToSiteReportResourceInstance(siteReportResource);
                    // The result of the post is read as the created resource, and it supplies the
                    // server Id.
                    var response = await _apiService.Post<SiteReportResourcesViewModel>(siteReportResourceInstance, "SiteReport/Resources");

                    // A null response counts as a failure without an exception, so the resource is
                    // marked pending but no ExceptionEvent is published.
                    if (response == null)
                    {
                        await SyncFailed(siteReportResource);
                        return;
                    }

                    // The server Id is set before SyncComplete saves, so it is stored together
                    // with Pending set to false.
                    siteReportResource.Id = response.Id;
                    await SyncComplete(siteReportResource);
                    return;
                }

                throw new Exception($"Invalid Resource");
            }
            catch (Exception ex)
            {
                // An exception from the post or from the save in SyncComplete lands here; the
                // resource is marked pending and the error is published instead of rethrown.
                await SyncFailed(siteReportResource);
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        private async Task SyncComplete(SiteReportResource siteReportResource)
        {
            siteReportResource.Pending = false;
            // The resource already has a LocalId here, so this save takes the update branch and
            // leaves the Reference unchanged.
            await SaveSiteReportResource(siteReportResource);
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }

        private async Task SyncFailed(SiteReportResource siteReportResource)
        {
            // PendingCreated is set only while it is null and is never cleared here, so it keeps
            // the time of the first recorded failure, while LastTried moves on with each attempt.
            if (siteReportResource.PendingCreated == null)
                siteReportResource.PendingCreated = DateTime.Now;

            siteReportResource.Pending = true;
            siteReportResource.LastTried = DateTime.Now;

            await SaveSiteReportResource(siteReportResource);
        }

        public async Task<List<SiteReportResource>> GetPendingSiteReportResources()
        {
            return await GetManyAsync(p => p.Pending);
        }

        public async Task SendPendingSiteReportResources()
        {
            // Each pending row is resent by its LocalId, and a failure leaves it pending with a
            // new LastTried. Errors raised inside SendSiteReportResource's try block are caught
            // there, so they do not stop this loop.
            var items = await GetManyAsync(p => p.Pending);

            foreach (var item in items)
            {
                await SendSiteReportResource(item.LocalId);
            }
        }
    }
}
