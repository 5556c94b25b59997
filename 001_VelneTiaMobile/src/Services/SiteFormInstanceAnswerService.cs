/*
 * Loads, saves and removes the answers of one form instance together with their photos, keeping
 * each answer's photo rows in step with it through the photo service. Reads select answers by
 * InstanceId and attach each answer's photos to PhotosTaken. Create and update write the answer
 * row first, then pass its LocalId and PhotosTaken to the photo service. Delete removes each
 * answer's photos before the answer itself, so photos are always handled under their answer's
 * LocalId.
 */
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

namespace VelneTia.Mobile.Services
{
    public class SiteFormInstanceAnswerService : ServiceBase<SiteFormInstanceAnswer>, ISiteFormInstanceAnswerService
    {
        /// <summary>
        /// Photo store that every read, write and delete in this class goes through, keyed by the
        /// answer's LocalId.
        /// </summary>
        private ISiteFormInstanceAnswerPhotoService _siteFormInstanceAnswerPhotoService { get; }
        private ISiteFormInstanceAnswerSignatureService _siteFormInstanceAnswerSignatureService { get; }

        public SiteFormInstanceAnswerService(ILocalStorage localStorage,
            ISiteFormInstanceAnswerPhotoService siteFormInstanceAnswerPhotoService,
            ISiteFormInstanceAnswerSignatureService siteFormInstanceAnswerSignatureService
        ) : base(localStorage)
        {
            _siteFormInstanceAnswerPhotoService = siteFormInstanceAnswerPhotoService;
            _siteFormInstanceAnswerSignatureService = siteFormInstanceAnswerSignatureService;
        }

        public async Task<List<SiteFormInstanceAnswer>> GetSiteFormInstanceAnswers(int siteFormInstanceId)
        {
            // InstanceId is matched against the instance's LocalId, which is what
            // SiteFormInstanceService passes in.
            var answers = await GetManyAsync(p => p.InstanceId == siteFormInstanceId);

            if (answers != null && answers.Any())
            {
                foreach (var answer in answers)
                {
                    // Photos are fetched with one query per answer, so an instance with 3 answers
                    // costs 4 storage reads in all.
                    var photos = await _siteFormInstanceAnswerPhotoService.GetSiteFormInstanceAnswerPhotos(answer.LocalId);
                    // A null or empty photo result becomes a fresh empty list, so callers can
                    // iterate PhotosTaken without a null check.
                    answer.PhotosTaken = photos != null && photos.Any() ? photos : new List<SiteFormInstanceAnswerPhoto>();
                }
            }

            // A null query result is turned into an empty list, so this method never returns null.
            return answers ?? new List<SiteFormInstanceAnswer>();
        }

        public async Task DeleteSiteFormInstanceAnswers(int siteFormInstanceId)
        {
            var answers = await GetManyAsync(p => p.InstanceId == siteFormInstanceId);
            
            foreach(var answer in answers)
            {
                // Photos go first, while the answer's LocalId still links them to a stored answer.
                await _siteFormInstanceAnswerPhotoService.DeleteSiteFormInstanceAnswerPhotos(answer.LocalId);
                await DeleteAsync(answer);
            }
        }

        public async Task UpdateSiteFormInstanceAnswer(SiteFormInstanceAnswer answer)
        {
            await UpdateAsync(answer);

            // The whole PhotosTaken list is handed to the photo service along with the answer's
            // LocalId.
            await _siteFormInstanceAnswerPhotoService.UpdateSiteFormInstanceAnswerPhotos(answer.LocalId, answer.PhotosTaken);
        }

        public async Task CreateSiteFormInstanceAnswer(SiteFormInstanceAnswer answer)
        {
            await InsertAsync(answer);

            await _siteFormInstanceAnswerPhotoService.CreateSiteFormInstanceAnswerPhotos(answer.LocalId, answer.PhotosTaken);
        }
    }
}
