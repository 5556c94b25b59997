/*
 * Holds the queue of form ids waiting to be downloaded: SiteFormService adds ids from the API's
 * changed-id list, reads them all to sync, and deletes each id once its form is processed.
 */
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class SiteFormSyncService : ServiceBase<SiteFormSync>, ISiteFormSyncService
    {
        public SiteFormSyncService(ILocalStorage localStorage) : base(localStorage)
        {

        }

        /// <summary>
        /// Returns without writing if the id is already queued, so repeated syncs never store
        /// duplicate rows.
        /// </summary>
        public async Task AddSiteFormInstance(int id)
        {
            var result = await GetAsync(p => p.Id == id);
            if(result != null)
            {
                // We have the form
                return;
            }
            await InsertAsync(new SiteFormSync { Id = id });
        }

        public async Task DeleteSiteFormInstance(int id)
        {
            await DeleteManyAsync(p => p.Id == id);
        }

        public async Task<List<SiteFormSync>> GetAll()
        {
            return await GetAllAsync();
        }
    }
}
