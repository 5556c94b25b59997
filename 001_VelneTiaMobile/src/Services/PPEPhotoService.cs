/*
 * Stores the PPE photo for a daily risk assessment, looked up and removed by that assessment's id.
 * AddPPEPhoto clears any photos already held for the assessment before inserting the new one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Helpers;
using Prism.Events;
using VelneTia.Mobile.Events;
using VelneTia.ViewModels;

namespace VelneTia.Mobile.Services
{
    public class PPEPhotoService : ServiceBase<PPEPhoto>, IPPEPhotoService
    {
        public PPEPhotoService(ILocalStorage localStorage) : base(localStorage)
        {
        }

        public async Task AddPPEPhoto(PPEPhoto ppePhoto)
        {
            // All photos for the assessment are loaded and deleted one by one. If the insert below
            // then fails, the old photos are already gone.
            var currentPhotos = await GetManyAsync(p => p.DailyRiskAssessmentId == ppePhoto.DailyRiskAssessmentId);
            if (currentPhotos != null && currentPhotos.Any())
            {
                foreach (var currentPhoto in currentPhotos)
                {
                    await DeleteAsync(currentPhoto);
                }
            }
            await InsertAsync(ppePhoto);
        }

        public async Task DeletePPEPhoto(int dailyRiskAssessmentId)
        {
            // Removes every photo for the assessment, one delete per row. An assessment with no
            // photos is a no-op.
            var currentPhotos = await GetManyAsync(p => p.DailyRiskAssessmentId == dailyRiskAssessmentId);
            if (currentPhotos != null && currentPhotos.Any())
            {
                foreach (var currentPhoto in currentPhotos)
                {
                    await DeleteAsync(currentPhoto);
                }
            }
        }

        public async Task<PPEPhoto> GetPPEPhoto(int dailyRiskAssessmentId)
        {
            // Returns the first photo for the assessment, or null when there is none.
            return await GetAsync(p => p.DailyRiskAssessmentId == dailyRiskAssessmentId);
        }
    }
}
