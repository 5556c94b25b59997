/*
 * Persists site report notes locally and attaches each note's photos through the photo service.
 * Reading a report's notes loads each note's photos by its LocalId. Saving writes the note first,
 * so its LocalId is known before the photos are stamped with it and stored.
 */
namespace VelneTia.Mobile.Services
{
    using VelneTia.Mobile.Helpers;
    using VelneTia.Mobile.Models;
    using VelneTia.ViewModels.SiteReport;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class SiteReportNoteService : ServiceBase<SiteReportNote>, ISiteReportNoteService
    {
        private ISiteReportNotePhotoService _siteReportNotePhotoService { get; }

        public SiteReportNoteService(ILocalStorage localStorage, ISiteReportNotePhotoService siteReportNotePhotoService) : base(localStorage)
        {
            _siteReportNotePhotoService = siteReportNotePhotoService;
        }

        public async Task DeleteSiteReportNote(SiteReportNote siteReportNote)
        {
            await DeleteAsync(siteReportNote);
        }

        public async Task<List<SiteReportNote>> GetSiteReportNotes(int reportId)
        {
            List<SiteReportNote> notes = await GetManyAsync(p => p.ReportId == reportId);

            if (notes != null && notes.Any())
            {
                foreach (var note in notes)
                {
                    // Photos are linked by the note's LocalId, not its Id, which matches the key
                    // SaveSiteReportNote stamps on them.
                    List<SiteReportNotePhoto> photos = await _siteReportNotePhotoService.GetSiteReportNotePhotos(note.LocalId);
                    // An empty list replaces a null or empty result, so callers can use Photos
                    // without a null check.
                    note.Photos = (photos != null && photos.Any()) ? photos : new List<SiteReportNotePhoto>();
                }
            }

            return notes;
        }

        public async Task SaveSiteReportNote(SiteReportNote siteReportNote)
        {
            // LocalId 0 marks a note not yet stored. For example, if the insert leaves LocalId 7,
            // the Reference becomes "Note 7 - " plus today's short date, and a second update
            // stores it.
            if (siteReportNote.LocalId == 0)
            {
                await InsertAsync(siteReportNote);
                int localId = siteReportNote.LocalId;
                siteReportNote.Reference = $"Note {localId} - {System.DateTime.Now.ToShortDateString()}";
                await UpdateAsync(siteReportNote);
            }
            else
            {
                await UpdateAsync(siteReportNote);
            }


            // With a null or empty Photos list the replace call is skipped, so any photo rows
            // already stored for the note are left as they are.
            if (siteReportNote.Photos != null && siteReportNote.Photos.Any())
            {
                // NoteId is stamped first so every photo belongs to this note, including a note
                // that was just inserted above.
                siteReportNote.Photos.ForEach(p => p.NoteId = siteReportNote.LocalId);
                await _siteReportNotePhotoService.CreateSiteReportNotePhotos(siteReportNote.LocalId, siteReportNote.Photos);
            }
        }
    }
}
