/*
 * Manages form instances in local storage and fronts their answers and signatures by delegating to
 * those two services. GetSiteFormInstance assembles an instance with its answers, each carrying
 * photos, and its signatures. DeleteSiteFormInstance removes answers and signatures before the
 * instance row. CompleteSiteFormInstance stamps the completion time and the app's current project
 * before saving. Child rows are linked to an instance through its LocalId.
 */
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

namespace VelneTia.Mobile.Services
{
    public class SiteFormInstanceService : ServiceBase<SiteFormInstance>, ISiteFormInstanceService
    {
        private ISiteFormInstanceAnswerService _siteFormInstanceAnswerService { get; }
        private ISiteFormInstanceSignatureService _siteFormInstanceSignatureService { get; }

        public SiteFormInstanceService(ILocalStorage localStorage,
            ISiteFormInstanceAnswerService siteFormInstanceAnswerService,
            ISiteFormInstanceSignatureService siteFormInstanceSignatureService) : base(localStorage)
        {
            _siteFormInstanceAnswerService = siteFormInstanceAnswerService;
            _siteFormInstanceSignatureService = siteFormInstanceSignatureService;
        }

        public async Task DeleteSiteFormInstance(SiteFormInstance siteFormInstance)
        {
            // Children are removed before the instance, using its LocalId as their InstanceId;
            // answer deletion also removes each answer's photos.
            await _siteFormInstanceAnswerService.DeleteSiteFormInstanceAnswers(siteFormInstance.LocalId);
            await _siteFormInstanceSignatureService.DeleteSiteFormInstanceSignatures(siteFormInstance.LocalId);
            await DeleteAsync(siteFormInstance);
        }

        public async Task<SiteFormInstance> AddSiteFormInstance(SiteFormInstance siteFormInstance)
        {
            await InsertAsync(siteFormInstance);
            // The stored row is read back by LocalId, and that row is returned rather than the
            // object that was passed in.
            return await GetAsync(p => p.LocalId == siteFormInstance.LocalId);
        }

        public async Task<List<SiteFormInstance>> GetSiteFormInstances()
        {
            return await GetAllAsync();
        }

        public async Task<SiteFormInstance> GetSiteFormInstance(int siteFormInstanceId)
        {
            var instance = await GetAsync(p => p.LocalId == siteFormInstanceId);

            // When no instance matches, null is returned and no answers or signatures are loaded.
            if(instance != null)
            {
                var answers = await _siteFormInstanceAnswerService.GetSiteFormInstanceAnswers(siteFormInstanceId);
                // An empty answer list is replaced by a new empty list, so Answers is never left
                // null here.
                instance.Answers = answers != null && answers.Any() ? answers : new List<SiteFormInstanceAnswer>();

                var signatures = await _siteFormInstanceSignatureService.GetSiteFormInstanceSignatures(siteFormInstanceId);
                // The signature service hands back the query result unchanged, so this check
                // covers both null and empty.
                instance.Signatures = signatures != null && signatures.Any() ? signatures : new List<SiteFormInstanceSignature>();
            }

            return instance;
        }

        public async Task UpdateSiteFormInstanceAnswer(SiteFormInstanceAnswer answer)
        {
            await _siteFormInstanceAnswerService.UpdateSiteFormInstanceAnswer(answer);
        }

        public async Task CreateSiteFormInstanceAnswer(SiteFormInstanceAnswer answer)
        {
            await _siteFormInstanceAnswerService.CreateSiteFormInstanceAnswer(answer);
        }

        public async Task Update(SiteFormInstance siteFormInstance)
        {
            // Writes only the instance row; answers, photos and signatures are saved through their
            // own methods.
            await UpdateAsync(siteFormInstance);
        }

        public async Task DeleteSiteFormInstanceSignature(SiteFormInstanceSignature siteFormInstanceSignature)
        {
            await _siteFormInstanceSignatureService.DeleteSiteFormInstanceSignature(siteFormInstanceSignature);
        }

        public async Task<List<SiteFormInstanceSignature>> GetSiteFormInstanceSignatures(int siteFormInstanceId)
        {
            return await _siteFormInstanceSignatureService.GetSiteFormInstanceSignatures(siteFormInstanceId);
        }

        public async Task AddSiteFormInstanceSignature(SiteFormInstanceSignature siteFormInstanceSignature)
        {
            await _siteFormInstanceSignatureService.AddSiteFormInstanceSignature(siteFormInstanceSignature);
        }
        public async Task CompleteSiteFormInstance(SiteFormInstance siteFormInstance)
        {
            // The completion time is recorded in UTC.
            siteFormInstance.DateCompleted = DateTime.UtcNow;
            // ProjectId is taken from the static App.ProjectId at completion, overwriting any
            // value already on the instance.
            siteFormInstance.ProjectId = App.ProjectId;
            await UpdateAsync(siteFormInstance);
        }

        public async Task<List<SiteFormInstance>> GetPendingSiteFormInstances()
        {
            // Selects instances whose Pending flag is set.
            return await GetManyAsync(p => p.Pending);
        }
    }
}
