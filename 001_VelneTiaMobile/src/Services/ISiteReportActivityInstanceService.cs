/*
 * Declares the SiteReportActivityInstance contract. It reads instances by report id, by activity
 * id or for today. Add and update calls hand back an instance. There are two delete overloads, and
 * calls to sync one instance by local id or send all pending ones.
 */
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISiteReportActivityInstanceService
    {
        Task<List<SiteReportActivityInstance>> GetSiteReportActivityInstances(int reportId);
        Task<SiteReportActivityInstance> AddSiteReportActivityInstance(SiteReportActivityInstance siteReportActivityInstance);
        Task DeleteSiteReportActivityInstance(SiteReportActivityInstance siteReportActivityInstance);
        /// <summary>
        /// This overload takes an integer id instead of the instance. ISiteReportService names the
        /// same parameter siteReportActivityInstanceActivityId.
        /// </summary>
        Task DeleteSiteReportActivityInstance(int siteReportActivityInstanceActivityDetailId);
        Task<List<SiteReportActivityInstance>> GetSiteReportActivityInstancesForToday(int reportId);
        Task<List<SiteReportActivityInstance>> GetSiteReportActivityInstancesByActivityId(int activityId);
        Task<SiteReportActivityInstance> UpdateSiteReportActivityInstance(SiteReportActivityInstance siteReportActivityInstance);
        Task SyncSiteReportActivityInstance(int localId);
        Task SendPendingSiteReportActivityInstances();
        Task<List<SiteReportActivityInstance>> GetPendingSiteReportActivityInstances();
        /// <summary>
        /// ServerSiteReportId is int?, so callers may pass null. The local id is a plain int.
        /// </summary>
        Task UpdateSiteReportActivityInstancesWithActualSiteReportId(int LocalSiteReportId, int? ServerSiteReportId);
    }
}
