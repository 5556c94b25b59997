/*
 * Stores the photos attached to a site report note in local storage, keyed by the note's id, and
 * saves a note's photo set as a full replacement.
 */
namespace VelneTia.Mobile.Services
{
    using VelneTia.Mobile.Helpers;
    using VelneTia.Mobile.Models;
    using VelneTia.ViewModels.SiteReport;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class SiteReportNotePhotoService : ServiceBase<SiteReportNotePhoto>, ISiteReportNotePhotoService
    {
        public SiteReportNotePhotoService(ILocalStorage localStorage) : base(localStorage)
        {
        }

        public async Task CreateSiteReportNotePhotos(int noteId, List<SiteReportNotePhoto> photos)
        {
            // Deleting first makes the save a replace, so photos dropped from the list are removed
            // instead of being left behind.
            await DeleteManyAsync(p => p.NoteId == noteId);
            await InsertAllAsync(photos);
        }

        public async Task<List<SiteReportNotePhoto>> GetSiteReportNotePhotos(int noteId)
        {
            return await GetManyAsync(p => p.NoteId == noteId);
        }
    }
}
