/*
 * Records, for each LastSyncType, when a sync last ran, storing the enum as an int in the LastSync
 * table.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Helpers;
using Prism.Events;
using VelneTia.Mobile.Events;
using VelneTia.ViewModels;
using VelneTia.Mobile.Constants;

namespace VelneTia.Mobile.Services
{
    public class LastSyncService : ServiceBase<LastSync>, ILastSyncService
    {
        public LastSyncService(ILocalStorage localStorage) : base(localStorage)
        {
        }

        public async Task DeleteAllLastSynced()
        {
            await DeleteManyAsync(p => p.LocalId > 0);
        }

        public async Task<LastSync> GetLastSynced(LastSyncType type)
        {
            // Returns null when that type has never been recorded.
            return await GetAsync(p => p.Type == (int)type);
        }

        public async Task UpdateLastSynced(LastSyncType type, DateTime dateTime)
        {
            // Deleting before inserting means repeated calls leave a single row for the type. For
            // example, updating the same type twice ends with one row holding the later time.
            await DeleteManyAsync(p => p.Type == (int)type);
            await InsertAsync(new LastSync
            {
                Type = (int)type,
                Synced = dateTime
            });
        }
    }
}
