/*
 * Declares the SiteReportSnag contract: list by report id, save returning a SiteReportSnag,
 * delete, send one by local id, list the pending ones and send them all. ISiteReportService
 * repeats all six signatures.
 */
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISiteReportSnagService
    {
        Task<List<SiteReportSnag>> GetSiteReportSnags(int reportId);
        Task<SiteReportSnag> SaveSiteReportSnag(SiteReportSnag siteReportSnag);
        Task DeleteSiteReportSnag(SiteReportSnag siteReportSnag);
        Task SendSiteReportSnag(int localId);
        Task<List<SiteReportSnag>> GetPendingSiteReportSnags();
        Task SendPendingSiteReportSnags();
    }
}
