/*
 * Declares the SiteReportCloseCall contract: list by report id, save returning a
 * SiteReportCloseCall, delete, send one by local id, list the pending ones and send them all.
 * ISiteReportService repeats five of these and names the list call GetCloseCalls.
 */
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISiteReportCloseCallService
    {
        Task<List<SiteReportCloseCall>> GetSiteReportCloseCalls(int reportId);
        Task<SiteReportCloseCall> SaveSiteReportCloseCall(SiteReportCloseCall siteReportCloseCall);
        Task DeleteSiteReportCloseCall(SiteReportCloseCall siteReportCloseCall);
        Task SendSiteReportCloseCall(int localId);
        Task<List<SiteReportCloseCall>> GetPendingSiteReportCloseCalls();
        Task SendPendingSiteReportCloseCalls();
    }
}
