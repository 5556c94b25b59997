/*
 * Declares adding and deleting single form instance signatures, and reading or deleting the
 * signatures of one instance by its id.
 */
using VelneTia.Mobile.Models;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace VelneTia.Mobile.Services
{
    public interface ISiteFormInstanceSignatureService
    {
        Task AddSiteFormInstanceSignature(SiteFormInstanceSignature signature);
        Task DeleteSiteFormInstanceSignature(SiteFormInstanceSignature signature);
        Task DeleteSiteFormInstanceSignatures(int siteFormInstanceId);
        Task<List<SiteFormInstanceSignature>> GetSiteFormInstanceSignatures(int siteFormInstanceId);
    }
}
