/*
 * Keeps a local copy of distribution lists in step with the API. Sync reads the last sync time and
 * asks the API for the lists changed since then, or for all lists when none was stored, deleted
 * ones included. It applies each item by server Id, stores the new sync time and publishes
 * SyncSuccessEvent. An exception is published as an ExceptionEvent instead, and then the time is
 * not stored and success is not announced. Add, Delete and GetAll work on local storage only.
 */
using Prism.Events;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class DistributionListService : ServiceBase<DistributionList>, IDistributionListService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }
        private ILastSyncService _lastSyncService { get; }

        public DistributionListService(ILocalStorage localStorage,
            IApiService apiService,
            IEventAggregator eventAggregator,
            ILastSyncService lastSyncService) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _lastSyncService = lastSyncService;
        }

        public async Task Add(DistributionList distributionList)
        {

            await InsertAsync(distributionList);

        }

        public async Task Delete(DistributionList distributionList)
        {
            // The stored row is looked up by Id first, so a caller's copy with the same Id removes
            // it, and an unknown Id does nothing.
            var existing = await GetAsync(p => p.Id == distributionList.Id);
            if (existing != null) { await DeleteAsync(existing); }
        }

        public async Task<List<DistributionList>> GetAll()
        {
            return await GetAllAsync();
        }

        #region Sync

        public async Task Sync()
        {
            try
            {
                DateTime? lastSync = null;
                var lastSynced = await _lastSyncService.GetLastSynced(Constants.LastSyncType.DistributionLists);
                if (lastSynced != null)
                {
                    lastSync = lastSynced.Synced;
                }

                // Taken before the request, so a change made while it runs is asked for again.
                var synced = DateTime.UtcNow;
                var items = new List<DistributionListViewModel>();
                if (lastSync != null)
                {
                    // The "s" format gives year-month-day, then T and hour:minute:second, with no
                    // time-zone marker. Escaping turns the colons into %3A so the value fits in
                    // the query string.
                    var value = Uri.EscapeDataString(((DateTime)lastSync).ToString("s"));
                    items = await _apiService.Get<List<DistributionListViewModel>>($"distributionlist/sync?lastSynced={value}&includeDeleted=true");
                }
                else { items = await _apiService.Get<List<DistributionListViewModel>>($"distributionlist/sync?includeDeleted=true"); }

                await ProcessSynced(items);
                // Stored once every item is applied; a failed request (a null reply) keeps the old time.
                if (items != null) await _lastSyncService.UpdateLastSynced(Constants.LastSyncType.DistributionLists, synced);

                // Published even when the API replied with null, since that path throws nothing.
                SyncComplete();
            }
            catch(Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }           
        }

        private async Task ProcessSynced(List<DistributionListViewModel> items)
        {
            // An empty response still counts as a completed sync.
            if (items == null || !items.Any()) { return; }

            foreach (var item in items)
            {
                // Local rows are matched on the server Id, not on LocalId.
                var existing = await GetAsync(p => p.Id == item.Id);

                if (existing != null) { await ProcessExisting(existing, item); 
                }
                else { await ProcessNew(item); }
            }
        }

        private async Task ProcessExisting(DistributionList existing, DistributionListViewModel item)
        {
            // A delete for a known list removes it. On update, the name is the only field copied.
            if (item.Deleted) { await DeleteAsync(existing); return; }

            existing.Name = item.Name;
            await UpdateAsync(existing);
        }

        private async Task ProcessNew(DistributionListViewModel item)
        {
            // A deleted item with no local row has nothing to remove and is skipped.
            if (item.Deleted) { return; }
            await InsertAsync(new DistributionList
            {
                Id = item.Id,
                Name = item.Name
            });
        }

        private void SyncComplete()
        {
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }
        #endregion
    }

}
