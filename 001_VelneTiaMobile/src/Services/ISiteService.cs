/*
 * Declares reading the Site list and a parameterless sync call that returns no data.
 */
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISiteService
    {
        Task<List<Site>> GetSites();
        Task SyncSites();
    }
}
