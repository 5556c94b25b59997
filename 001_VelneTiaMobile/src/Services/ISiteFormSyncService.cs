/*
 * Declares asynchronous SiteFormSync operations: add and delete by integer id, and reading the
 * records as a list.
 */
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISiteFormSyncService
    {
        Task DeleteSiteFormInstance(int id);
        Task AddSiteFormInstance(int id);

        Task<List<SiteFormSync>> GetAll();
    }
}
