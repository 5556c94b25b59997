/*
 * SiteService keeps the local table of sites in step with the server. SyncSites reads the last
 * sync time for sites and asks the "site" endpoint for changes since then, or for everything the
 * first time, always including deleted sites. It applies each site returned, then stores the new
 * sync time and publishes SyncSuccessEvent. Applying a site updates the name of a stored one,
 * deletes it when marked deleted, or inserts it when it is not stored and not deleted. Exceptions
 * are published as ExceptionEvent and not thrown.
 */
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class SiteService : ServiceBase<Site>, ISiteService
    {
        IApiService _apiService { get; }
        IEventAggregator _eventAggregator { get; }
        ILastSyncService _lastSyncService { get; }

        public SiteService(ILocalStorage localStorage, IApiService apiService, IEventAggregator eventAggregator, ILastSyncService lastSyncService)
            : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _lastSyncService = lastSyncService;
        }

        public async Task<List<Site>> GetSites()
        {
            return await GetAllAsync();
        }

        public async Task SyncSites()
        {
            try
            {
                DateTime? lastSync = null;
                var lastSyncData = await _lastSyncService.GetLastSynced(LastSyncType.Site);
                if (lastSyncData != null)
                {
                    lastSync = lastSyncData.Synced;
                }

                // Taken before the request, so a change made while it runs is asked for again.
                var synced = DateTime.UtcNow;
                var sites = new List<SiteViewModel>();

                if (lastSync.HasValue)
                {
                    // The "s" format gives a sortable time to the second with no offset, and
                    // escaping turns colons into "%3A", so 10:05:30 is sent as 10%3A05%3A30. The
                    // stored value came from DateTime.UtcNow, so this is a UTC time with no zone
                    // marker.
                    var lastSyncDate = Uri.EscapeDataString(lastSync.Value.ToString("s"));

                    sites = await _apiService.Get<List<SiteViewModel>>($"site?lastSynced={lastSyncDate}&includeDeleted=true");
                }
                else
                {
                    sites = await _apiService.Get<List<SiteViewModel>>("site?includeDeleted=true");
                }

                await ProcessSynced(sites);
                // Stored once every site is applied, also for an empty list; a failed request (a null
                // reply) keeps the old time.
                if (sites != null) await _lastSyncService.UpdateLastSynced(LastSyncType.Site, synced);
                // SyncSuccessEvent is published even when the reply was null and nothing was
                // applied.
                SyncComplete();
            }
            catch (Exception ex)
            {
                // An exception before UpdateLastSynced leaves the old sync time, so the next sync
                // asks again from that point.
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        private async Task ProcessSynced(List<SiteViewModel> sites)
        {
            if (sites == null || !sites.Any())
            {
                return;
            }

            foreach (var site in sites)
            {
                // Sites are matched on the server Id, not on a local key.
                var existingSite = await GetAsync(p => p.Id == site.Id);
                if (existingSite != null)
                {
                    await ProcessExisting(existingSite, site);
                    continue;
                }
                await ProcessNew(site);
            }
        }

        /// <summary>
        /// A deleted flag takes precedence over any change; otherwise only Name is copied onto the
        /// stored site.
        /// </summary>
        private async Task ProcessExisting(Site existingSite, SiteViewModel site)
        {
            if (site.Deleted)
            {
                await DeleteAsync(existingSite);
                return;
            }

            existingSite.Name = site.Name;
            await UpdateAsync(existingSite);
        }

        private async Task ProcessNew(SiteViewModel site)
        {
            // A deleted site that was never stored is skipped, so it is not added and then
            // removed.
            if (site.Deleted)
            {
                return;
            }

            await InsertAsync(new Site()
            {
                Id = site.Id,
                Name = site.Name
            });
        }

        private void SyncComplete()
        {
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }
    }
}
