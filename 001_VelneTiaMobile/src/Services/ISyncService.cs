/*
 * Declares listing and syncing pending SyncItem records, plus a sync delay given as a TimeSpan.
 */
using VelneTia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISyncService
    {
        Task<List<SyncItem>> GetPending();
        Task SyncPending();
        /// <summary>
        /// This is the only member that is not async, and it returns void, so callers cannot await
        /// its completion.
        /// </summary>
        void SyncData();
        TimeSpan GetSyncDelay();
    }
}
