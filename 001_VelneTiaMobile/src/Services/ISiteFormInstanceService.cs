/*
 * Declares the form instance lifecycle: add, which hands back a SiteFormInstance; update;
 * complete; delete; and reads of one, all or pending instances. It also repeats the answer create
 * and update members of the answer service, and the signature add, delete and list members of the
 * signature service, with the same parameters.
 */
using VelneTia.Mobile.Models;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace VelneTia.Mobile.Services
{
    public interface ISiteFormInstanceService
    {
        Task DeleteSiteFormInstance(SiteFormInstance siteFormInstance);
        Task<SiteFormInstance> AddSiteFormInstance(SiteFormInstance siteFormInstance);
        Task<List<SiteFormInstance>> GetSiteFormInstances();
        Task<SiteFormInstance> GetSiteFormInstance(int siteFormInstanceId);
        Task UpdateSiteFormInstanceAnswer(SiteFormInstanceAnswer answer);
        Task CreateSiteFormInstanceAnswer(SiteFormInstanceAnswer answer);
        Task Update(SiteFormInstance siteFormInstance);
        Task DeleteSiteFormInstanceSignature(SiteFormInstanceSignature siteFormInstanceSignature);
        Task<List<SiteFormInstanceSignature>> GetSiteFormInstanceSignatures(int siteFormInstanceId);
        Task AddSiteFormInstanceSignature(SiteFormInstanceSignature siteFormInstanceSignature);
        Task CompleteSiteFormInstance(SiteFormInstance siteFormInstance);
        Task<List<SiteFormInstance>> GetPendingSiteFormInstances();
    }
}
