/*
 * Keeps the device's list of site report event types in step with the server for the current
 * project. A sync reads the last sync time and asks the server for either every event type or only
 * those changed since then, with deleted ones included. Each row is applied by its server Id: a
 * deleted row removes the local copy, a known row gets its text updated, and an unknown live row
 * is inserted. GetEventTypes returns every stored row.
 */
using Prism.Events;
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels.SiteReport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class SiteReportEventTypeService : ServiceBase<VelneTia.Mobile.Models.SiteReportEventType>, ISiteReportEventTypeService
    {

        IApiService _apiService { get; }
        IEventAggregator _eventAggregator { get; }
        ILastSyncService _lastSyncService { get; }

        public SiteReportEventTypeService(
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
        public async Task<List<SiteReportEventType>> GetEventTypes()
        {
            return await GetAllAsync();
        }

        public async Task SyncEventTypes()
        {
            try
            {
                DateTime? lastSync = null;

                var lastSynced = await _lastSyncService.GetLastSynced(LastSyncType.SiteReportEventType);

                if (lastSynced != null)
                    lastSync = lastSynced.Synced;

                // Taken before the request, so a change made while it runs is asked for again.
                var synced = DateTime.UtcNow;
                List<SiteReportEventTypeViewModel> eventTypes = new List<SiteReportEventTypeViewModel>();

                if (lastSync.HasValue)
                {
                    // The stored time is sent in the sortable "s" form, with its colons escaped
                    // for the query string.
                    string syncDate = Uri.EscapeDataString(lastSync.Value.ToString("s"));

                    eventTypes = await _apiService.Get<List<SiteReportEventTypeViewModel>>(
                        $"SiteReport/EventType/Project/{App.ProjectId}?lastSynced={syncDate}&includeDeleted=true");
                }
                else
                {
                    eventTypes = await _apiService.Get<List<SiteReportEventTypeViewModel>>(
                        $"SiteReport/EventType/Project/{App.ProjectId}?includeDeleted=true");
                }

                await ProcessSynced(eventTypes);
                // Stored once every row is applied; a failed request (a null reply) keeps the old time.
                if (eventTypes != null) await _lastSyncService.UpdateLastSynced(LastSyncType.SiteReportEventType, synced);

                // Runs after any reply that did not throw, including a null one, so
                // SyncSuccessEvent does not by itself mean rows were received.
                SyncComplete();
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        private async Task ProcessSynced(List<SiteReportEventTypeViewModel> eventTypes)
        {
            // An empty reply still moves the sync time forward.
            if (eventTypes == null || !eventTypes.Any())
                return;

            foreach (var eventType in eventTypes)
            {
                // Matched on the server Id, which ProcessNew stores as the local Id.
                var existingEventType = await GetAsync(p => p.Id == eventType.Id);

                if (existingEventType != null)
                {
                    await ProcessExisting(existingEventType, eventType);
                }
                else
                {
                    await ProcessNew(eventType);
                }
            }
        }

        private async Task ProcessExisting(SiteReportEventType existingEventType, SiteReportEventTypeViewModel eventType)
        {
            // A deleted server row removes the local copy; otherwise only the EventType text is
            // copied.
            if (eventType.Deleted)
            {
                await DeleteAsync(existingEventType);
                return;
            }

            existingEventType.EventType = eventType.EventType;
            await UpdateAsync(existingEventType);
        }

        private async Task ProcessNew(SiteReportEventTypeViewModel eventType)
        {
            // A row deleted on the server that was never stored locally is skipped, so nothing is
            // kept for it.
            if (eventType.Deleted)
                return;

            await InsertAsync(new SiteReportEventType()
            {
                Id = eventType.Id,
                EventType = eventType.EventType
            });
        }

        private void SyncComplete()
        {
            // Published without a payload; listeners learn only that a sync finished.
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }
    }
}
