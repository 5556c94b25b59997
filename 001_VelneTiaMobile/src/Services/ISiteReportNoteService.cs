/*
 * Declares listing SiteReportNote records by report id, and saving and deleting one note. Unlike
 * the close call and snag saves, this save returns no record.
 */
using VelneTia.Mobile.Models;
using VelneTia.Mobile.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISiteReportNoteService
    {
        Task<List<SiteReportNote>> GetSiteReportNotes(int reportId);
        Task SaveSiteReportNote(SiteReportNote siteReportNote);
        Task DeleteSiteReportNote(SiteReportNote siteReportNote);
    }
}
