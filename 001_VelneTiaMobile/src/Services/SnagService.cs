/*
 * Keeps a local store of the snags assigned to the current user in step with the server, and sends
 * the user's close-outs back. SyncOpenSnags fetches the open list, using the stored sync time when
 * there is one. ProcessSynced then merges each item: stored rows are updated or removed, and new
 * ones are inserted only if they are not deleted and are owned by the current user. CloseSnag puts
 * a close-out to the server. Success removes the local row; failure marks it Pending so that
 * GetPendingOpenSnags and SendPendingOpenSnags can retry it. Exceptions are published as
 * ExceptionEvent, not thrown.
 */
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelneTia.ViewModels.SiteReport;

namespace VelneTia.Mobile.Services
{
    public class SnagService : ServiceBase<OpenSnag>, ISnagService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }
        private ILastSyncService _lastSyncService { get; }

        public SnagService(ILocalStorage localStorage, IApiService apiService, IEventAggregator eventAggregator, ILastSyncService lastSyncService) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _lastSyncService = lastSyncService;
        }

        /// <summary>
        /// Sends only the Id and the close-out fields. It returns the server's reply, or null when
        /// Put returns null, or an empty view model after an exception. In both failure cases the
        /// snag is kept locally as pending.
        /// </summary>
        public async Task<SiteReportSnagsViewModel> CloseSnag(OpenSnag snag)
        {
            try
            {
                var closedSnag = await _apiService.Put<SiteReportSnagsViewModel>(new SiteReportSnagsViewModel
                {
                    Id = snag.Id,
                    CloseDate = snag.CloseDate,
                    ClosedOutBy = snag.ClosedOutBy,
                    ClosedOutById = snag.ClosedOutById,
                    CloseDetail = snag.CloseDetail,
                    ClosePhotoReference = snag.ClosePhotoReference,
                    CloseSignatureReference = snag.CloseSignatureReference,
                }, "SiteReport/Snags/close");
                // A null reply counts as a failed send, just like an exception.
                if (closedSnag == null)
                {
                    await SyncFailed(snag);
                }
                else
                {
                    await SyncComplete(snag);
                }
                return closedSnag;
            }
            catch (Exception ex)
            {
                await SyncFailed(snag);
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return new SiteReportSnagsViewModel();
            }
        }

        /// <summary>
        /// A closed snag is no longer open, so its local row is deleted, not kept.
        /// </summary>
        private async Task SyncComplete(OpenSnag openSnag)
        {
            openSnag.Pending = false;
            await DeleteAsync(openSnag);
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }

        /// <summary>
        /// PendingCreated is set only on the first failure, while LastTried moves on each attempt.
        /// For example, failures at 09:00 and 09:30 leave PendingCreated 09:00 and LastTried 09:30.
        /// SyncService.GetPending shows these as Created and LastTried.
        /// </summary>
        private async Task SyncFailed(OpenSnag openSnag)
        {
            if (!openSnag.PendingCreated.HasValue)
            {
                openSnag.PendingCreated = DateTime.Now;
            }
            openSnag.Pending = true;
            openSnag.LastTried = DateTime.Now;
            await UpdateAsync(openSnag);
            await GetAllAsync();
        }

        /// <summary>
        /// An exception gives an empty array. ProcessExisting takes that as a reason to keep the
        /// old image, while ProcessNew stores it as is.
        /// </summary>
        public async Task<byte[]> GetSnagImage(int id)
        {
            try
            {
                return await _apiService.Get<byte[]>($"SiteReport/Snags/ImageBytes/{id}");
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return new byte[0];
            }
        }

        public async Task SyncOpenSnags()
        {
            try
            {
                DateTime? lastSync = null;
                var lastsynced = await _lastSyncService.GetLastSynced(LastSyncType.OpenSnag);
                if (lastsynced != null)
                {
                    lastSync = lastsynced.Synced;
                }

                // Taken before the request, so a change made while it runs is asked for again.
                var synced = DateTime.UtcNow;
                List<SiteReportSnagsViewModel> openSnags = new List<SiteReportSnagsViewModel>();
                if (lastSync.HasValue)
                {
                    // The "s" format gives yyyy-MM-ddTHH:mm:ss with no zone marker, even though
                    // the stored value comes from DateTime.UtcNow. Escaping makes the colons safe
                    // for a query string.
                    var encoded = Uri.EscapeDataString(lastSync.Value.ToString("s"));
                    // includeDeleted=true lets deletions made on the server reach ProcessExisting,
                    // which removes the local copy.
                    openSnags = await _apiService.Get<List<SiteReportSnagsViewModel>>($"SiteReport/Snags/Open?lastSynced={encoded}&includeDeleted=true");
                }
                else
                {
                    // With no stored sync time, the full open list is requested.
                    openSnags = await _apiService.Get<List<SiteReportSnagsViewModel>>($"SiteReport/Snags/Open?includeDeleted=true");
                }
                await ProcessSynced(openSnags);
                // Stored once every snag is processed; a failed request (a null reply) keeps the old time.
                if (openSnags != null) await _lastSyncService.UpdateLastSynced(LastSyncType.OpenSnag, synced);
                // The success event is published whenever no exception was thrown.
                SyncComplete();
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        private async Task ProcessSynced(List<SiteReportSnagsViewModel> openSnags)
        {
            if (openSnags == null || !openSnags.Any()) return;
            foreach (var openSnag in openSnags)
            {
                // Server items are matched to local rows by Id alone.
                var existingOpenSnag = await GetAsync(p => p.Id == openSnag.Id);
                if (existingOpenSnag != null)
                {
                    await ProcessExisting(existingOpenSnag, openSnag);
                }
                else
                {
                    await ProcessNew(openSnag);
                }
            }
        }

        private async Task ProcessExisting(OpenSnag existingOpenSnag, SiteReportSnagsViewModel openSnag)
        {
            // If App.UserId fails to parse, currentUserId stays Guid.Empty, so every snag with a
            // real owner is treated as someone else's.
            Guid.TryParse(App.UserId, out var currentUserId);
            // A snag that is deleted or now assigned to another user has its local copy removed,
            // and no other fields are copied.
            if (openSnag.Deleted || openSnag.ActionOwnerId != currentUserId)
            {
                await DeleteAsync(existingOpenSnag);
                return;
            }
            // Only these fields come from the server. Pending, PendingCreated, LastTried and the
            // close-out fields on the local row stay as they were.
            existingOpenSnag.ProjectId = openSnag.ProjectId;
            existingOpenSnag.Reference = openSnag.Reference;
            existingOpenSnag.DateTaken = openSnag.DateTaken;
            existingOpenSnag.Detail = openSnag.Detail;
            // Each update fetches the image again; a failed fetch (an empty array) keeps the stored
            // image.
            var image = await GetSnagImage(openSnag.Id);
            if (image != null && image.Length > 0)
                existingOpenSnag.Image = image;
            existingOpenSnag.Location = openSnag.Location;
            existingOpenSnag.Notes = openSnag.Notes;
            existingOpenSnag.Priority = openSnag.Priority;
            await UpdateAsync(existingOpenSnag);
        }

        /// <summary>
        /// Applies the same deleted and owner filter as ProcessExisting, but skipped items are
        /// simply never stored.
        /// </summary>
        private async Task ProcessNew(SiteReportSnagsViewModel openSnag)
        {
            Guid.TryParse(App.UserId, out var currentUserId);
            if (openSnag.Deleted || openSnag.ActionOwnerId != currentUserId)
            {
                return;
            }
            var newOpenSnag = new OpenSnag
            {
                Id = openSnag.Id,
                ProjectId = openSnag.ProjectId,
                Reference = openSnag.Reference,
                DateTaken = openSnag.DateTaken,
                Detail = openSnag.Detail,
                Image = await GetSnagImage(openSnag.Id),
                Location = openSnag.Location,
                Notes = openSnag.Notes,
                Priority = openSnag.Priority
            };

            await InsertAsync(newOpenSnag);
        }

        /// <summary>
        /// This overload without arguments serves SyncOpenSnags and only raises the success event;
        /// it touches no stored row.
        /// </summary>
        private void SyncComplete()
        {
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }

        /// <summary>
        /// Snags awaiting a close-out upload are hidden. DateTaken is converted to local time on
        /// the returned objects only, and nothing is written back here.
        /// </summary>
        public async Task<List<OpenSnag>> GetOpenSnags()
        {
            var openSnags = await GetAllAsync();
            if (openSnags != null)
            {
                openSnags = openSnags.Where(p => !p.Pending).ToList();
                foreach (var openSnag in openSnags)
                {
                    openSnag.DateTaken = openSnag.DateTaken.ToLocalTime();
                }
            }
            return openSnags;
        }

        public async Task UpdateSnag(OpenSnag snag)
        {
            await UpdateAsync(snag);
        }

        public async Task<List<OpenSnag>> GetPendingOpenSnags()
        {
            // Pending rows are close-outs whose send failed in CloseSnag.
            return await GetManyAsync(p => p.Pending);
        }

        /// <summary>
        /// Retries are sent one at a time. A snag that fails again stays pending, and only its
        /// LastTried is updated.
        /// </summary>
        public async Task SendPendingOpenSnags()
        {
            var openSnags = await GetPendingOpenSnags();
            foreach (var openSnag in openSnags)
            {
                await CloseSnag(openSnag);
            }
        }
    }
}
