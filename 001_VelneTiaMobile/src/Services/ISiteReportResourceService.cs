/*
 * Declares the SiteReportResource contract: list by report id, save returning a
 * SiteReportResource, delete, send one by local id, list the pending ones and send them all.
 * ISiteReportService repeats all six signatures.
 */
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISiteReportResourceService
    {
        Task<List<SiteReportResource>> GetSiteReportResources(int reportId);
        Task<SiteReportResource> SaveSiteReportResource(SiteReportResource siteReportResource);
        Task DeleteSiteReportResource(SiteReportResource siteReportResource);
        Task SendSiteReportResource(int localId);
        Task<List<SiteReportResource>> GetPendingSiteReportResources();
        Task SendPendingSiteReportResources();
    }
}
