/*
 * Declares photo storage for one form answer, keyed by the answer id: read all, delete all, and
 * separate Create and Update members that each take the answer id with a whole list of photos.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;

namespace VelneTia.Mobile.Services
{
    public interface ISiteFormInstanceAnswerPhotoService
    {
        Task<List<SiteFormInstanceAnswerPhoto>> GetSiteFormInstanceAnswerPhotos(int siteFormInstanceAnswerId);
        Task DeleteSiteFormInstanceAnswerPhotos(int siteFormInstanceAnswerId);
        Task UpdateSiteFormInstanceAnswerPhotos(int siteFormInstanceAnswerId, List<SiteFormInstanceAnswerPhoto> photos);
        Task CreateSiteFormInstanceAnswerPhotos(int siteFormInstanceAnswerId, List<SiteFormInstanceAnswerPhoto> photos);
    }
}
