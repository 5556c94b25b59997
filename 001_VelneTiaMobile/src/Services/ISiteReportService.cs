/*
 * Declares one combined contract for a site report: the report records themselves plus question
 * answers, close calls, activity details and instances, snags, resources and notes. Most members
 * repeat signatures from the per-part interfaces such as ISiteReportCloseCallService or
 * ISiteReportSnagService, so many parts can be reached through this type alone. For reports, close
 * calls, snags, resources and activity instances, it pairs a single-item send or sync call with a
 * pending list and a send-all-pending call.
 */
using VelneTia.Mobile.Models;
using VelneTia.Mobile.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace VelneTia.Mobile.Services
{
    public interface ISiteReportService
    {
        Task<List<SiteReport>> GetSiteReports();
        Task<SiteReport> UpdateSiteReport(SiteReport siteReport);
        Task DeleteSiteReport(SiteReport siteReport);
        Task<List<SiteReportAnswer>> GetSiteReportQuestionAnswers(int reportId);
        /// <summary>
        /// This save takes view models, while ISiteReportQuestionAnswerService saves
        /// SiteReportAnswer models. The read above returns SiteReportAnswer in both interfaces.
        /// </summary>
        Task SaveSiteReportQuestionAnswers(List<SiteReportQuestionAnswerViewModel> questionAnswers);
        /// <summary>
        /// Same signature as ISiteReportCloseCallService.GetSiteReportCloseCalls under a shorter
        /// name.
        /// </summary>
        Task<List<SiteReportCloseCall>> GetCloseCalls(int reportId);
        /// <summary>
        /// Has the same types as ISiteReportActivityDetailService.GetSiteReportDetailsForDate. That
        /// interface's delete and sync calls have no counterpart here.
        /// </summary>
        Task<List<SiteReportActivityDetail>> GetSiteReportActivitiesForDate(DateTime date);
        Task<List<SiteReportActivityInstance>> GetSiteReportActivityInstances(int reportId);
        Task<SiteReportCloseCall> SaveSiteReportCloseCall(SiteReportCloseCall siteReportCloseCall);
        Task DeleteSiteReportCloseCall(SiteReportCloseCall siteReportCloseCall);
        Task DeleteSiteReportSnag(SiteReportSnag siteReportSnag);
        Task<List<SiteReportSnag>> GetSiteReportSnags(int reportId);
        Task<SiteReportSnag> SaveSiteReportSnag(SiteReportSnag siteReportSnag);
        Task DeleteSiteReportResource(SiteReportResource siteReportResource);
        Task<List<SiteReportResource>> GetSiteReportResources(int reportId);
        Task<SiteReportResource> SaveSiteReportResource(SiteReportResource siteReportResource);
        Task DeleteSiteReportNote(SiteReportNote siteReportNote);
        Task<List<SiteReportNote>> GetSiteReportNotes(int reportId);
        Task SaveSiteReportNote(SiteReportNote siteReportNote);
        /// <summary>
        /// Sending and reading a single report both take an integer id. The two members after
        /// GetSiteReport list the pending reports and send them.
        /// </summary>
        Task SendSiteReport(int id);
        Task<SiteReport> GetSiteReport(int id);
        Task<List<SiteReport>> GetPendingSiteReports();
        Task SendPendingSiteReports();
        Task SendSiteReportCloseCall(int localId);
        Task<List<SiteReportCloseCall>> GetPendingSiteReportCloseCalls();
        Task SendPendingSiteReportCloseCalls();
        Task SendSiteReportSnag(int localId);
        Task<List<SiteReportSnag>> GetPendingSiteReportSnags();
        Task SendPendingSiteReportSnags();
        Task SendSiteReportResource(int localId);
        Task<List<SiteReportResource>> GetPendingSiteReportResources();
        Task SendPendingSiteReportResources();
        Task<SiteReportActivityInstance> AddSiteReportActivityInstance(SiteReportActivityInstance siteReportActivityInstance);
        Task DeleteSiteReportActivityInstance(SiteReportActivityInstance siteReportActivityInstance);
        /// <summary>
        /// The parameter is named ...ActivityId here but ...ActivityDetailId in
        /// ISiteReportActivityInstanceService. The type is int in both.
        /// </summary>
        Task DeleteSiteReportActivityInstance(int siteReportActivityInstanceActivityId);
        Task<List<SiteReportActivityInstance>> GetSiteReportActivityInstancesForToday(int reportId);
        Task<List<SiteReportActivityInstance>> GetSiteReportActivityInstancesByActivityId(int activityId);
        Task<SiteReportActivityInstance> UpdateSiteReportActivityInstance(SiteReportActivityInstance siteReportActivityInstance);
        /// <summary>
        /// For activity instances, the single-item call is named Sync rather than Send.
        /// UpdateSiteReportActivityInstancesWithActualSiteReportId from
        /// ISiteReportActivityInstanceService does not appear in this interface.
        /// </summary>
        Task SyncSiteReportActivityInstance(int localId);
        Task<List<SiteReportActivityInstance>> GetPendingSiteReportActivityInstances();
        Task SendPendingSiteReportActivityInstances();
    }
}
