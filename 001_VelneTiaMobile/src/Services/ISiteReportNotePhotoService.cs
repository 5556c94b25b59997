/*
 * Declares reading the SiteReportNotePhoto records of a note id and creating a list of photos
 * under one note id.
 */
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISiteReportNotePhotoService
    {
        Task<List<SiteReportNotePhoto>> GetSiteReportNotePhotos(int noteId);
        Task CreateSiteReportNotePhotos(int noteId, List<SiteReportNotePhoto> photos);
    }
}
