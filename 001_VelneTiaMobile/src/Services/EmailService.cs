/*
 * Keeps a local copy of email addresses in step with the API. Sync reads the last sync time and
 * fetches the addresses changed since then, or all of them when none was stored, deleted ones
 * included. It applies each item by server Id, stores the new time and publishes SyncSuccessEvent.
 * An exception is published as an ExceptionEvent and skips both steps. Add, Delete and GetAll act
 * on local storage only.
 */
using Prism.Events;
using VelneTia.Mobile.Constants;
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
    public class EmailService : ServiceBase<EmailAddress>, IEmailService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }
        private ILastSyncService _lastSyncService { get; }

        public EmailService(ILocalStorage localStorage,
            IApiService apiService,
            IEventAggregator eventAggregator,
            ILastSyncService lastSyncService) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _lastSyncService = lastSyncService;
        }

        public async Task Add(EmailAddress emailAddress)
        {

            await InsertAsync(emailAddress);

        }

        public async Task Delete(EmailAddress emailAddress)
        {
            // The given object is deleted directly, with no lookup by Id first.
            await DeleteAsync(emailAddress);
        }

        public async Task<List<EmailAddress>> GetAll()
        {
            return await GetAllAsync();
        }

        #region Sync

        public async Task Sync()
        {
            try
            {
                DateTime? lastSync = null;
                var lastSynced = await _lastSyncService.GetLastSynced(Constants.LastSyncType.Emails);
                if (lastSynced != null)
                {
                    lastSync = lastSynced.Synced;
                }

                // Taken before the request, so a change made while it runs is asked for again.
                var synced = DateTime.UtcNow;
                var items = new List<EmailViewModel>();
                if (lastSync != null)
                {
                    // The "s" format has no time-zone marker. Escaping turns its colons into %3A
                    // for the query string.
                    var value = Uri.EscapeDataString(((DateTime)lastSync).ToString("s"));
                    items = await _apiService.Get<List<EmailViewModel>>($"email/sync?lastSynced={value}&includeDeleted=true");
                }
                else { items = await _apiService.Get<List<EmailViewModel>>($"email/sync?includeDeleted=true"); }

                // An empty reply leaves the store as it was but still counts as done, so the time
                // is stored and success is published.
                await ProcessSynced(items);
                // Stored once every item is applied; a failed request (a null reply) keeps the old time.
                if (items != null) await _lastSyncService.UpdateLastSynced(Constants.LastSyncType.Emails, synced);

                // Published even when the API replied with null, since that path throws nothing.
                SyncComplete();
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        private async Task ProcessSynced(List<EmailViewModel> items)
        {
            if (items == null || !items.Any()) { return; }

            foreach (var item in items)
            {
                // Items are matched on the server Id. An unknown item that is not deleted is
                // inserted, and a known one is updated or removed.
                var existing = await GetAsync(p => p.Id == item.Id);

                if (existing != null)
                {
                    await ProcessExisting(existing, item);
                }
                else { await ProcessNew(item); }
            }
        }

        private async Task ProcessExisting(EmailAddress existing, EmailViewModel item)
        {
            if (item.Deleted) { await DeleteAsync(existing); return; }

            // Name and Address are the only fields copied from the server.
            existing.Name = item.Name;
            existing.Address = item.Address;

            await UpdateAsync(existing);
        }

        private async Task ProcessNew(EmailViewModel item)
        {
            // A deleted item with no local row is skipped.
            if (item.Deleted) { return; }
            await InsertAsync(new EmailAddress
            {
                Id = item.Id,
                Name = item.Name,
                Address = item.Address
            });
        }

        private void SyncComplete()
        {
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }
        #endregion
    }
}
