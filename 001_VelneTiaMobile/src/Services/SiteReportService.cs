/*
 * SiteReportService keeps site reports in local storage through ServiceBase<SiteReport> and hands
 * each part of a report (answers, close calls, snags, resources, notes, activity instances and
 * details) to the service given for that part. Saving a new report takes two writes: an insert
 * that assigns its LocalId, then an update that stores a name and reference built after that
 * insert. Sending a report gathers its parts by local id, converts them to one view model, posts
 * it to "SiteReport/Instance", passes the server id on to the report's activity instances and
 * sends pending activity instances. It then stores the report as complete or as pending for a
 * later retry. SendPendingSiteReports sends every report flagged Pending; pending parts of other
 * kinds are sent through their own services.
 */
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.ViewModels;
using VelneTia.ViewModels.SiteReport;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class SiteReportService : ServiceBase<SiteReport>, ISiteReportService
    {
        /// <summary>
        /// The part services and helpers below are set only in the constructor and read by the
        /// methods that delegate to them.
        /// </summary>
        ISiteReportQuestionAnswerService _siteReportQuestionAnswerService { get; }
        ISiteReportCloseCallService _siteReportCloseCallService { get; }
        ISiteReportActivityInstanceService _siteReportActivityInstanceService { get; }
        ISiteReportSnagService _siteReportSnagService { get; }
        ISiteReportResourceService _siteReportResourceService { get; }
        ISiteReportNoteService _siteReportNoteService { get; }
        IPhotoService _photoService { get; }
        IApiService _apiService { get; }
        IEventAggregator _eventAggregator { get; }
        ISiteReportActivityDetailService _siteReportActivityDetailService { get; }

        public SiteReportService(ILocalStorage localStorage,
            ISiteReportQuestionAnswerService siteReportQuestionAnswerService,
            IEventAggregator eventAggregator, ISiteReportCloseCallService siteReportCloseCallService,
            ISiteReportSnagService siteReportSnagService,
            IApiService apiService,
            ISiteReportNoteService siteReportNoteService,
            ISiteReportResourceService siteReportResourceService,
            IPhotoService photoService,
            ISiteReportActivityInstanceService siteReportActivityInstanceService,
            ISiteReportActivityDetailService siteReportActivityDetailService)
            : base(localStorage)
        {
            _siteReportQuestionAnswerService = siteReportQuestionAnswerService;
            _siteReportCloseCallService = siteReportCloseCallService;
            _siteReportSnagService = siteReportSnagService;
            _siteReportResourceService = siteReportResourceService;
            _siteReportNoteService = siteReportNoteService;
            _photoService = photoService;
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _siteReportActivityInstanceService = siteReportActivityInstanceService;
            _siteReportActivityDetailService = siteReportActivityDetailService;
        }

        /// <summary>
        /// GetAllAsync may give null; an empty list is returned in its place, so callers can
        /// enumerate the result without a null check.
        /// </summary>
        public async Task<List<SiteReport>> GetSiteReports()
        {
            var siteReports = await GetAllAsync();
            if (siteReports == null)
            {
                siteReports = new List<SiteReport>();
            }

            return siteReports;
        }

        /// <summary>
        /// A LocalId of 0 marks a report not yet stored. InsertAsync fills in LocalId, which is
        /// needed before the name can be built. For LocalId 7 on a Monday, the name becomes "SR7 -
        /// [Monday " plus the short date in the current culture plus "]". The reference is a new
        /// GUID string made only on this first save, so later saves keep it. Either path returns
        /// the row read back by local id, not the object passed in.
        /// </summary>
        public async Task<SiteReport> UpdateSiteReport(SiteReport siteReport)
        {
            var localId = 0;
            if (siteReport.LocalId == 0)
            {
                await InsertAsync(siteReport);
                localId = siteReport.LocalId;

                // The name uses LocalId, which is only known once InsertAsync has run, so this
                // second write cannot be folded into the insert.
                siteReport.Name = $"SR{siteReport.LocalId} - [{siteReport.Date.DayOfWeek} {siteReport.Date.ToShortDateString()}]";
                siteReport.Reference = Guid.NewGuid().ToString();
                await UpdateAsync(siteReport);
            }
            else
            {
                localId = siteReport.LocalId;
                await UpdateAsync(siteReport);
            }

            return await GetAsync(p => p.LocalId == localId);
        }

        public async Task<List<SiteReportAnswer>> GetSiteReportQuestionAnswers(int reportId)
        {
            return await _siteReportQuestionAnswerService.GetSiteReportQuestionAnswers(reportId);
        }

        /// <summary>
        /// Each view model becomes a SiteReportAnswer, with its Id carried over as LocalId and its
        /// image bytes and paths copied as they are. The whole list goes to the answer service in
        /// one call.
        /// </summary>
        public async Task SaveSiteReportQuestionAnswers(List<SiteReportQuestionAnswerViewModel> questionAnswers)
        {
            await _siteReportQuestionAnswerService.SaveSiteReportQuestionAnswers(questionAnswers.Select(p => new SiteReportAnswer()
            {
                LocalId = p.Id,
                Notes = p.Notes,
                Question = p.Question,
                ReportId = p.ReportId,
                Time = p.Time,
                ImagePath = p.ImagePath,
                AlbumPath = p.AlbumPath,
                ImageBytes = p.ImageBytes
            }).ToList());
        }

        public async Task<SiteReportCloseCall> SaveSiteReportCloseCall(SiteReportCloseCall siteReportCloseCall)
        {
            return await _siteReportCloseCallService.SaveSiteReportCloseCall(siteReportCloseCall);
        }

        public async Task<List<SiteReportCloseCall>> GetCloseCalls(int reportId)
        {
            var closeCalls = await _siteReportCloseCallService.GetSiteReportCloseCalls(reportId);
            return closeCalls;
        }

        /// <summary>
        /// This reads activity details by date through the detail service, not by report id.
        /// </summary>
        public async Task<List<SiteReportActivityDetail>> GetSiteReportActivitiesForDate(DateTime date)
        {
            return await _siteReportActivityDetailService.GetSiteReportDetailsForDate(date);
        }

        public async Task DeleteSiteReport(SiteReport siteReport)
        {
            await DeleteAsync(siteReport);
        }

        public async Task DeleteSiteReportCloseCall(SiteReportCloseCall siteReportCloseCall)
        {
            await _siteReportCloseCallService.DeleteSiteReportCloseCall(siteReportCloseCall);
        }

        public async Task DeleteSiteReportSnag(SiteReportSnag siteReportSnag)
        {
            await _siteReportSnagService.DeleteSiteReportSnag(siteReportSnag);
        }

        public async Task<List<SiteReportSnag>> GetSiteReportSnags(int reportId)
        {
            return await _siteReportSnagService.GetSiteReportSnags(reportId);
        }

        public async Task<SiteReportSnag> SaveSiteReportSnag(SiteReportSnag siteReportSnag)
        {
            return await _siteReportSnagService.SaveSiteReportSnag(siteReportSnag);
        }

        public async Task DeleteSiteReportResource(SiteReportResource siteReportResource)
        {
            await _siteReportResourceService.DeleteSiteReportResource(siteReportResource);
        }

        public async Task<List<SiteReportResource>> GetSiteReportResources(int reportId)
        {
            return await _siteReportResourceService.GetSiteReportResources(reportId);
        }

        public async Task<SiteReportResource> SaveSiteReportResource(SiteReportResource siteReportResource)
        {
            return await _siteReportResourceService.SaveSiteReportResource(siteReportResource);
        }

        public async Task DeleteSiteReportNote(SiteReportNote siteReportNote)
        {
            await _siteReportNoteService.DeleteSiteReportNote(siteReportNote);
        }

        public async Task<List<SiteReportNote>> GetSiteReportNotes(int reportId)
        {
            return await _siteReportNoteService.GetSiteReportNotes(reportId);
        }

        public async Task SaveSiteReportNote(SiteReportNote siteReportNote)
        {
            await _siteReportNoteService.SaveSiteReportNote(siteReportNote);
        }

        private bool ValidSiteReport(SiteReport siteReport)
        {
            return true;
        }

        /// <summary>
        /// Reads the bare report, then fills each child list with a separate query keyed by the
        /// same local id. Answers, close calls, notes, resources and snags are stored as whole
        /// objects.
        /// </summary>
        private async Task<SiteReport> MapSiteReport(int id)
        {
            var siteReport = await GetAsync(p => p.LocalId == id);
            siteReport.Answers = await _siteReportQuestionAnswerService.GetSiteReportQuestionAnswers(id);
            siteReport.CloseCalls = await _siteReportCloseCallService.GetSiteReportCloseCalls(id);
            siteReport.Notes = await _siteReportNoteService.GetSiteReportNotes(id);
            siteReport.Resources = await _siteReportResourceService.GetSiteReportResources(id);
            siteReport.Snags = await _siteReportSnagService.GetSiteReportSnags(id);

            var siteReportActivityInstances = await _siteReportActivityInstanceService.GetSiteReportActivityInstances(id);
            // Only the ActivityDetailId of each activity instance is kept on the report; the
            // instances themselves are sent through the activity instance service.
            siteReport.ActivityDetailIds = siteReportActivityInstances.Select(p => p.ActivityDetailId).ToList();

            return siteReport;
        }

        /// <summary>
        /// Builds the payload for "SiteReport/Instance". Answers and Notes are left as deferred
        /// Select queries over the report's lists, so they run when the view model is enumerated,
        /// for example when it is posted. Each answer carries the report's Reference, so it can be
        /// matched to the report by that value. ProjectId and Type come from App, not from the
        /// report. ReportDate goes through ToUniversalTime, which treats a date of unspecified kind
        /// as local time.
        /// </summary>
        private SiteReportInstanceViewModel ConvertToSiteReportInstance(SiteReport siteReport)
        {
            return new SiteReportInstanceViewModel()
            {
                MobileReference = siteReport.MobileReference,
                Location = siteReport.Location,
                Signature = siteReport.Signature,
                Reference = siteReport.Reference,
                Answers = siteReport.Answers.Select(p => new SiteReportAnswersViewModel()
                {
                    SiteReportReference = siteReport.Reference,
                    QuestionText = p.Question,
                    Notes = p.Notes,
                    Time = p.Time,
                    Image = p.ImageBytes
                }),
                Notes = siteReport.Notes.Select(p => new SiteReportNotesViewModel()
                {
                    Reference = p.Reference,
                    Title = p.Title,
                    Notes = p.Notes,
                    Photos = p.Photos.Select(q => new SiteReportNotePhotosViewModel()
                    {
                        Photo = q.ImageBytes
                    }).ToList()
                }),
                ActivityDetailIds = siteReport.ActivityDetailIds,
                ProjectId = App.ProjectId,
                ReportDate = siteReport.Date.ToUniversalTime(),
                Type = App.RoleId
            };
        }

        /// <summary>
        /// Sends one report. Any outcome other than a non-null server reply leaves the report
        /// Pending so it can be retried later; once the server holds it, it is not queued again.
        /// MapSiteReport runs outside the try, so an exception there reaches the caller without
        /// marking the report as failed.
        /// </summary>
        public async Task SendSiteReport(int id)
        {
            var siteReport = await MapSiteReport(id);

            try
            {
                if (ValidSiteReport(siteReport))
                {
                    var siteReportInstance = ConvertToSiteReportInstance(siteReport);

                    // The reply is read as a SiteReportInstanceViewModel; its Id is the id the
                    // server gave the report.
                    var remoteSiteReport = await _apiService.Post<SiteReportInstanceViewModel>(siteReportInstance, "SiteReport/Instance");

                    // A null reply ends the send here, before any activity instance is touched.
                    if (remoteSiteReport == null)
                    {
                        await SyncFailed(siteReport);
                        return;
                    }

                    // This is set on the in-memory report only; it reaches storage when
                    // SyncComplete, or SyncFailed in the catch, saves the report.
                    siteReport.SiteReportServerId = remoteSiteReport.Id;

                    // Activity instances stored under this report's local id are given the server
                    // id. This runs before the pending send below.
                    await _siteReportActivityInstanceService.UpdateSiteReportActivityInstancesWithActualSiteReportId(siteReport.LocalId, siteReport.SiteReportServerId);

                    // This sends every pending activity instance, not only this report's; those
                    // that fail stay queued on their own.
                    await SendPendingSiteReportActivityInstances();

                    await SyncComplete(siteReport);
                }
                else
                {
                    throw new Exception("Invalid Report");
                }
            }
            catch (Exception ex)
            {
                // A report the server already holds is complete; a retry would post it twice.
                if (siteReport.SiteReportServerId.HasValue)
                    await SyncComplete(siteReport);
                else
                    await SyncFailed(siteReport);
                // The exception is published only after the report's state has been saved,
                // whichever branch the catch took.
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        /// <summary>
        /// The report is saved through UpdateSiteReport; its LocalId is already set, so this takes
        /// the update path, and its name and reference stay as they are. SyncSuccessEvent is
        /// published only after that save finishes.
        /// </summary>
        private async Task SyncComplete(SiteReport siteReport)
        {
            siteReport.Pending = false;
            siteReport.Published = true;
            siteReport.Complete = true;
            await UpdateSiteReport(siteReport);
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }

        /// <summary>
        /// Complete is set here as well, so Pending alone tells a failed report apart from a sent
        /// one. Published is left as it was.
        /// </summary>
        private async Task SyncFailed(SiteReport siteReport)
        {
            // PendingCreated keeps the time of the first failure across retries, while LastTried
            // moves on each attempt. Both use local time, unlike the UTC ReportDate that is sent.
            if (!siteReport.PendingCreated.HasValue)
            {
                siteReport.PendingCreated = DateTime.Now;
            }
            siteReport.Pending = true;
            siteReport.Complete = true;
            siteReport.LastTried = DateTime.Now;
            await UpdateSiteReport(siteReport);
        }

        public async Task<List<SiteReport>> GetPendingSiteReports()
        {
            return await GetManyAsync(p => p.Pending);
        }

        /// <summary>
        /// Reports are sent one after another. A null reply or an exception inside the try is
        /// handled within SendSiteReport, so the loop goes on. An exception from MapSiteReport,
        /// which runs outside that try, leaves the loop and reaches the caller.
        /// </summary>
        public async Task SendPendingSiteReports()
        {
            var siteReports = await GetManyAsync(p => p.Pending);
            foreach (var siteReport in siteReports)
            {
                await SendSiteReport(siteReport.LocalId);
            }
        }

        /// <summary>
        /// From here on, most methods pass their arguments straight to the owning part service and
        /// return its result unchanged.
        /// </summary>
        public async Task SendSiteReportCloseCall(int localId)
        {
            await _siteReportCloseCallService.SendSiteReportCloseCall(localId);
        }

        public async Task<List<SiteReportCloseCall>> GetPendingSiteReportCloseCalls()
        {
            var siteReportCloseCalls = await _siteReportCloseCallService.GetPendingSiteReportCloseCalls();
            return siteReportCloseCalls;
        }

        public async Task SendPendingSiteReportCloseCalls()
        {
            await _siteReportCloseCallService.SendPendingSiteReportCloseCalls();
        }

        public async Task SendSiteReportSnag(int localId)
        {
            await _siteReportSnagService.SendSiteReportSnag(localId);
        }

        public async Task<List<SiteReportSnag>> GetPendingSiteReportSnags()
        {
            return await _siteReportSnagService.GetPendingSiteReportSnags();
        }

        public async Task SendPendingSiteReportSnags()
        {
            await _siteReportSnagService.SendPendingSiteReportSnags();
        }

        public async Task SendSiteReportResource(int localId)
        {
            await _siteReportResourceService.SendSiteReportResource(localId);
        }

        public async Task<List<SiteReportResource>> GetPendingSiteReportResources()
        {
            return await _siteReportResourceService.GetPendingSiteReportResources();
        }

        public async Task SendPendingSiteReportResources()
        {
            await _siteReportResourceService.SendPendingSiteReportResources();
        }

        public async Task SendPendingSiteReportActivityInstances()
        {
            await _siteReportActivityInstanceService.SendPendingSiteReportActivityInstances();
        }

        public async Task<List<SiteReportActivityInstance>> GetPendingSiteReportActivityInstances()
        {
            return await _siteReportActivityInstanceService.GetPendingSiteReportActivityInstances();
        }

        /// <summary>
        /// This returns only the stored report row; its child lists are filled by MapSiteReport
        /// alone.
        /// </summary>
        public async Task<SiteReport> GetSiteReport(int id)
        {
            return await GetAsync(p => p.LocalId == id);
        }

        public async Task<List<SiteReportActivityInstance>> GetSiteReportActivityInstances(int reportId)
        {
            return await _siteReportActivityInstanceService.GetSiteReportActivityInstances(reportId);
        }

        public async Task<List<SiteReportActivityInstance>> GetSiteReportActivityInstancesByActivityId(int activityId)
        {
            return await _siteReportActivityInstanceService.GetSiteReportActivityInstancesByActivityId(activityId);
        }

        public async Task<List<SiteReportActivityInstance>> GetSiteReportActivityInstancesForToday(int reportId)
        {
            return await _siteReportActivityInstanceService.GetSiteReportActivityInstancesForToday(reportId);
        }

        public async Task<SiteReportActivityInstance> AddSiteReportActivityInstance(SiteReportActivityInstance siteReportActivityInstance)
        {
            return await _siteReportActivityInstanceService.AddSiteReportActivityInstance(siteReportActivityInstance);
        }

        public async Task DeleteSiteReportActivityInstance(SiteReportActivityInstance siteReportActivityInstance)
        {
            await _siteReportActivityInstanceService.DeleteSiteReportActivityInstance(siteReportActivityInstance);
        }

        /// <summary>
        /// This overload deletes by an int id passed as it stands to the activity instance service,
        /// not by an instance object.
        /// </summary>
        public async Task DeleteSiteReportActivityInstance(int siteReportActivityInstanceActivityId)
        {
            await _siteReportActivityInstanceService.DeleteSiteReportActivityInstance(siteReportActivityInstanceActivityId);
        }

        public async Task<SiteReportActivityInstance> UpdateSiteReportActivityInstance(SiteReportActivityInstance siteReportActivityInstance)
        {
            return await _siteReportActivityInstanceService.UpdateSiteReportActivityInstance(siteReportActivityInstance);
        }

        public async Task SyncSiteReportActivityInstance(int localId)
        {
            await _siteReportActivityInstanceService.SyncSiteReportActivityInstance(localId);
        }
    }
}
