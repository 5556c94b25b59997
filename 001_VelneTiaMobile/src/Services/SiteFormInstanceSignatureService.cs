/*
 * Adds, deletes and reads the signatures of a form instance in local storage, with each method
 * making a single ServiceBase call. Add and delete act on the object passed in. Bulk delete and
 * read select by InstanceId, which SiteFormInstanceService fills with the instance's LocalId.
 */
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace VelneTia.Mobile.Services
{
    public class SiteFormInstanceSignatureService : ServiceBase<SiteFormInstanceSignature>, ISiteFormInstanceSignatureService
    {
        public SiteFormInstanceSignatureService(ILocalStorage localStorage) : base(localStorage)
        {
        }

        public async Task AddSiteFormInstanceSignature(SiteFormInstanceSignature signature)
        {
            await InsertAsync(signature);
        }

        public async Task DeleteSiteFormInstanceSignature(SiteFormInstanceSignature signature)
        {
            await DeleteAsync(signature);
        }

        public async Task DeleteSiteFormInstanceSignatures(int siteFormInstanceId)
        {
            // Removes every signature for the instance in one call. SiteFormInstanceService runs
            // this during instance deletion, after the answers are gone.
            await DeleteManyAsync(p => p.InstanceId == siteFormInstanceId);
        }

        public async Task<List<SiteFormInstanceSignature>> GetSiteFormInstanceSignatures(int siteFormInstanceId)
        {
            return await GetManyAsync(p => p.InstanceId == siteFormInstanceId);
        }
    }
}
