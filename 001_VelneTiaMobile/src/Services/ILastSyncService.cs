/*
 * Declares reading and setting the last sync time for one LastSyncType, and a delete-all member
 * that takes no key.
 */
using VelneTia.Mobile.Constants;
using System;
using System.Threading.Tasks;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;

namespace VelneTia.Mobile.Services
{
    public interface ILastSyncService
    {
        Task DeleteAllLastSynced();
        Task<LastSync> GetLastSynced(LastSyncType type);
        Task UpdateLastSynced(LastSyncType type, DateTime dateTime);
    }
}
