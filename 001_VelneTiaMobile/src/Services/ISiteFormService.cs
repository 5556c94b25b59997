/*
 * Declares the site form operations the view models call: reading forms and stored instances,
 * saving answers, managing an instance's signatures, and completing and sending an instance. Every
 * member returns a Task, so callers await each step. The signature pages, for example, add or
 * delete a signature and then re-read the list by instance id before sending by that same id.
 */
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Views;
using VelneTia.ViewModels.FormBuilder;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneTia.Mobile.Services
{
    public interface ISiteFormService
    {
        Task DeleteSiteFormInstance(SiteFormInstance siteFormInstance);
        Task<SiteFormInstance> AddSiteFormInstance(SiteFormInstance siteFormInstance);
        Task<List<SiteFormInstance>> GetSiteFormInstances();
        Task<SiteFormInstance> GetSiteFormInstance(int siteFormInstanceId);
        Task GetSiteFormsToSync();
        Task SyncSiteForms();
        Task<List<SiteForm>> GetSiteForms();
        Task<SiteForm> GetSiteForm(int formId);
        Task UpdateSiteFormInstanceAnswer(SiteFormInstanceAnswer answer);
        Task CreateSiteFormInstanceAnswer(SiteFormInstanceAnswer answer);
        Task SendSiteFormInstance(int localId);
        Task<List<SiteFormInstance>> GetPendingSiteFormInstances();
        Task SendPendingSiteFormInstances();
        Task DeleteSiteFormInstanceSignature(SiteFormInstanceSignature signature);
        Task<List<SiteFormInstanceSignature>> GetSiteFormInstanceSignatures(int instanceId);
        Task AddSiteFormInstanceSignature(SiteFormInstanceSignature siteFormInstanceSignature);
        Task CompleteSiteFormInstance(SiteFormInstance siteFormInstance);
    }
}
