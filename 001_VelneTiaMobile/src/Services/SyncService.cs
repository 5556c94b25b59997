/*
 * Runs the app's two-way sync across many record services. GetPending collects every record type
 * waiting to upload into one SyncItem list for display, and SyncPending sends them in a fixed
 * order. SyncData pulls server data in sequence on the main thread and publishes a SyncEvent
 * progress message before each step. It is throttled by a running flag and by App.LastSynced, so a
 * call is ignored while a sync runs or within 30 seconds of the last start. GetSyncDelay reports
 * the time since that start.
 */
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Models;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneTia.Mobile.Services
{
    public class SyncService : ISyncService
    {
        private ITaskBriefService _taskBriefService { get; }
        private IDailyRiskAssessmentInstanceService _dailyRiskAssessmentInstanceService { get; }
        private ISiteReportService _siteReportService { get; }
        private ISiteFormService _siteFormService { get; }
        private ITaskBriefApiDocumentService _taskBriefApiDocumentService { get; }
        private ISiteService _siteService { get; }
        private ISiteReportQuestionService _siteReportQuestionService { get; }
        private ISiteReportActivityDetailService _siteReportActivityDetailService { get; }
        private ISiteReportEventTypeService _siteReportEventTypeService { get; }
        private ISnagService _snagService { get; }
        private IProjectService _projectService { get; }
        private IEmailService _emailService { get; }
        private IDistributionListService _distributionListService { get; }
        private IEventAggregator _eventAggregator { get; }

        /// <summary>
        /// Set before the work is queued and cleared in the finally block. A SyncData call made
        /// while a sync is running therefore returns at once.
        /// </summary>
        private bool _syncing { get; set; }

        public SyncService(ITaskBriefService taskBriefService, IDailyRiskAssessmentInstanceService dailyRiskAssessmentInstanceService, ISiteReportService siteReportService, ISiteFormService siteFormService, ITaskBriefApiDocumentService taskBriefApiDocumentService, ISiteService siteService, ISiteReportQuestionService siteReportQuestionService, ISiteReportEventTypeService siteReportEventTypeService, ISnagService snagService, ISiteReportActivityDetailService siteReportActivityDetailService, IProjectService projectService, IEmailService emailService, IDistributionListService distributionListService, IEventAggregator eventAggregator)
        {
            _taskBriefService = taskBriefService;
            _dailyRiskAssessmentInstanceService = dailyRiskAssessmentInstanceService;
            _siteReportService = siteReportService;
            _siteFormService = siteFormService;
            _taskBriefApiDocumentService = taskBriefApiDocumentService;
            _siteService = siteService;
            _siteReportQuestionService = siteReportQuestionService;
            _siteReportEventTypeService = siteReportEventTypeService;
            _snagService = snagService;
            _projectService = projectService;
            _emailService = emailService;
            _distributionListService = distributionListService;
            _eventAggregator = eventAggregator;
            _siteReportActivityDetailService = siteReportActivityDetailService;
        }

        /// <summary>
        /// Queries each service in turn and concatenates the results without sorting. Task briefs
        /// come first and open snags last, with a display name built per type.
        /// </summary>
        public async Task<List<SyncItem>> GetPending()
        {
            var pendingTaskBriefs = await _taskBriefService.GetPendingTaskBriefs();
            var pendingDailyRiskAssessments = await _dailyRiskAssessmentInstanceService.GetPendingDailyRiskAssessments();
            var pendingSiteReports = await _siteReportService.GetPendingSiteReports();
            var pendingSiteReportCloseCalls = await _siteReportService.GetPendingSiteReportCloseCalls();
            var pendingSiteReportSnags = await _siteReportService.GetPendingSiteReportSnags();
            var pendingSiteReportResources = await _siteReportService.GetPendingSiteReportResources();
            var pendingSiteReportActivityInstances = await _siteReportService.GetPendingSiteReportActivityInstances();
            var pendingSiteFormInstances = await _siteFormService.GetPendingSiteFormInstances();
            var pendingOpenSnags = await _snagService.GetPendingOpenSnags();

            var pending = pendingTaskBriefs.Select(p => new SyncItem {Name = "Task Brief" , Created = p.PendingCreated, LastTried = p.LastTried}).ToList();
            // ToLongDateString formats with the current culture.
            pending.AddRange(pendingDailyRiskAssessments.Select(p => new SyncItem { Name = $"Daily Risk Assessment {p.StartDateTime.Value.ToLongDateString()}", Created = p.PendingCreated, LastTried = p.LastTried}).ToList());
            pending.AddRange(pendingSiteReports.Select(p => new SyncItem { Name = $"Site Report {p.Reference}", Created = p.PendingCreated, LastTried = p.LastTried}).ToList());
            pending.AddRange(pendingSiteReportCloseCalls.Select(p => new SyncItem { Name = $"Close Call {p.Reference}", Created = p.PendingCreated, LastTried = p.LastTried }).ToList());
            pending.AddRange(pendingSiteReportSnags.Select(p => new SyncItem { Name = $"Snag {p.Reference}", Created = p.PendingCreated, LastTried = p.LastTried }).ToList());
            pending.AddRange(pendingSiteReportResources.Select(p => new SyncItem { Name = $"Resource {p.Reference}", Created = p.PendingCreated, LastTried = p.LastTried }).ToList());
            pending.AddRange(pendingSiteReportActivityInstances.Select(p => new SyncItem { Name = $"Activity {p.Name}", Created = p.PendingCreated, LastTried = p.LastTried}).ToList());
            pending.AddRange(pendingSiteFormInstances.Select(p => new SyncItem { Name = $"Form {p.Name}", Created = p.PendingCreated, LastTried = p.LastTried}).ToList());
            pending.AddRange(pendingOpenSnags.Select(p => new SyncItem { Name = $"Open Snag {p.Reference}", Created = p.PendingCreated, LastTried = p.LastTried}).ToList());
            return pending;
        }

        /// <summary>
        /// Each type's send is awaited in turn. Site report close calls, snags, resources and
        /// activity instances go before the site reports themselves, and open-snag close-outs go
        /// last. There is no catch here, so an exception from one send skips the remaining ones.
        /// </summary>
        public async Task SyncPending()
        {
            await _taskBriefService.SendPendingTaskBriefs();
            await _dailyRiskAssessmentInstanceService.SendPendingDailyRiskAssessments();
            await _siteReportService.SendPendingSiteReportCloseCalls();
            await _siteReportService.SendPendingSiteReportSnags();
            await _siteReportService.SendPendingSiteReportResources();
            await _siteReportService.SendPendingSiteReportActivityInstances();
            await _siteReportService.SendPendingSiteReports();
            await _siteFormService.SendPendingSiteFormInstances();
            await _snagService.SendPendingOpenSnags();
        }

        /// <summary>
        /// Returns before any work runs; the sync itself is queued onto the main thread.
        /// </summary>
        public void SyncData()
        {
            if (_syncing) return;
            // With a last start 20 seconds ago the call returns; at 31 seconds it goes ahead. The
            // window counts from the start of the last sync, not its end.
            if (App.LastSynced.HasValue && DateTime.UtcNow - App.LastSynced.Value < new TimeSpan(0, 0, 30)) return;
            // Stamped before queuing, so a repeat call that arrives before the queued work begins
            // is also throttled.
            App.LastSynced = DateTime.UtcNow;
            _syncing = true;
            // The async lambda runs on the UI thread, and its awaits resume there, so the
            // published events reach subscribers on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Each message goes out before its step is awaited, so the banner names the
                    // step in progress.
                    _eventAggregator.GetEvent<SyncEvent>().Publish(new SyncPayload{Syncing = true, Message = "Syncing Projects"});
                    await _projectService.SyncProjects();
                    _eventAggregator.GetEvent<SyncEvent>().Publish(new SyncPayload { Syncing = true, Message = "Syncing Sites" });
                    await _siteService.SyncSites();
                    _eventAggregator.GetEvent<SyncEvent>().Publish(new SyncPayload { Syncing = true, Message = "Syncing Site Report Questions" });
                    await _siteReportQuestionService.SyncSiteReportQuestions();
                    _eventAggregator.GetEvent<SyncEvent>().Publish(new SyncPayload { Syncing = true, Message = "Syncing Site Report Activities" });
                    await _siteReportActivityDetailService.SyncSiteReportActivityDetails();
                    _eventAggregator.GetEvent<SyncEvent>().Publish(new SyncPayload { Syncing = true, Message = "Syncing Event Types" });
                    await _siteReportEventTypeService.SyncEventTypes();
                    _eventAggregator.GetEvent<SyncEvent>().Publish(new SyncPayload { Syncing = true, Message = "Syncing Open Snags" });
                    await _snagService.SyncOpenSnags();
                    _eventAggregator.GetEvent<SyncEvent>().Publish(new SyncPayload { Syncing = true, Message = "Syncing Emails" });
                    await _emailService.Sync();
                    _eventAggregator.GetEvent<SyncEvent>().Publish(new SyncPayload { Syncing = true, Message = "Syncing Distribution Lists" });
                    await _distributionListService.Sync();
                    _eventAggregator.GetEvent<SyncEvent>().Publish(new SyncPayload { Syncing = true, Message = "Syncing Site Forms" });
                    // Both site form calls share the one "Syncing Site Forms" message.
                    await _siteFormService.GetSiteFormsToSync();
                    await _siteFormService.SyncSiteForms();
                }
                catch (Exception ex)
                {
                    // An exception from any step skips all the steps after it in this run.
                    _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                }
                finally
                {
                    // Also after a step that throws, so the banner clears and later syncs run.
                    _eventAggregator.GetEvent<SyncEvent>().Publish(new SyncPayload{Syncing = false, Message = string.Empty});
                    _syncing = false;
                }
            });
        }

        /// <summary>
        /// Returns a zero TimeSpan if no sync has started since App.LastSynced was unset. Otherwise
        /// it returns the time since the last start; a start 45 seconds ago gives 00:00:45.
        /// </summary>
        public TimeSpan GetSyncDelay()
        {
            if (App.LastSynced == null) return new TimeSpan();
            return DateTime.UtcNow - App.LastSynced.Value;
        }
    }
}
