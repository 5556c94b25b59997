/*
 * Stores photos attached to site form answers, linked by the answer id held in InstanceAnswerId.
 * Reads and deletes select by that id. Update replaces the whole set with one predicate delete and
 * one batch insert. Create adds photos one insert at a time and does not remove earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Helpers;
using Prism.Events;
using VelneTia.Mobile.Events;
using VelneTia.ViewModels;

namespace VelneTia.Mobile.Services
{
    public class SiteFormInstanceAnswerPhotoService : ServiceBase<SiteFormInstanceAnswerPhoto>, ISiteFormInstanceAnswerPhotoService
    {
        public SiteFormInstanceAnswerPhotoService(ILocalStorage localStorage) : base(localStorage)
        {
        }

        public async Task<List<SiteFormInstanceAnswerPhoto>> GetSiteFormInstanceAnswerPhotos(int siteFormInstanceAnswerId)
        {
            // Returns an empty list when the answer has no photos.
            return await GetManyAsync(p => p.InstanceAnswerId == siteFormInstanceAnswerId);
        }

        public async Task DeleteSiteFormInstanceAnswerPhotos(int siteFormInstanceAnswerId)
        {
            await DeleteManyAsync(p => p.InstanceAnswerId == siteFormInstanceAnswerId);
        }

        /// <summary>
        /// Replaces the answer's photos, each stamped with the answer id. The old rows are deleted
        /// before the insert, so a failed insert leaves the answer with no photos.
        /// </summary>
        public async Task UpdateSiteFormInstanceAnswerPhotos(int siteFormInstanceAnswerId, List<SiteFormInstanceAnswerPhoto> photos)
        {
            await DeleteManyAsync(p => p.InstanceAnswerId == siteFormInstanceAnswerId);
            // This overwrites any InstanceAnswerId the caller set on the photos.
            photos.ForEach(p => p.InstanceAnswerId = siteFormInstanceAnswerId);
            await InsertAllAsync(photos);
        }

        public async Task CreateSiteFormInstanceAnswerPhotos(int siteFormInstanceAnswerId, List<SiteFormInstanceAnswerPhoto> photos)
        {
            // Each photo is stamped with the answer id just before its own insert. If an insert
            // fails midway, the photos already inserted stay, and so do photos stored before the
            // call.
            foreach (var photo in photos)
            {
                photo.InstanceAnswerId = siteFormInstanceAnswerId;
                await InsertAsync(photo);
            }
        }
    }
}
