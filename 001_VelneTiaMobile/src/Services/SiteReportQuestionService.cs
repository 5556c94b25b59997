/*
 * Mirrors the server's site report questions for the current project into local storage. The sync
 * fetches the questions for App.ProjectId and App.RoleId, including deleted ones, and matches each
 * one by server Id against local rows. A matched row is updated, or removed when the server marks
 * it deleted. An unmatched question is inserted unless it is deleted. The last-sync time is
 * recorded before the list is examined, a success event follows processing, and any exception is
 * published as an ExceptionEvent instead of being thrown.
 */
namespace VelneTia.Mobile.Services
{
    using Prism.Events;
    using VelneTia.Mobile.Constants;
    using VelneTia.Mobile.Events;
    using VelneTia.Mobile.Helpers;
    using VelneTia.Mobile.Models;
    using VelneTia.ViewModels.SiteReport;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class SiteReportQuestionService : ServiceBase<SiteReportQuestion>, ISiteReportQuestionService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }
        private ILastSyncService _lastSyncService { get; }

        public SiteReportQuestionService(ILocalStorage localStorage, IApiService apiService, IEventAggregator eventAggregator, ILastSyncService lastSyncService) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _lastSyncService = lastSyncService;
        }

        public async Task<List<SiteReportQuestion>> GetSiteReportQuestions()
        {
            // The filter reads App.ProjectId at call time, so questions synced for other projects
            // stay stored but are not returned.
            return await GetManyAsync(p => p.ProjectId == App.ProjectId);
        }

        public async Task SyncSiteReportQuestions()
        {
            try
            {
                List<SiteReportQuestionViewModel> siteReportQuestions = new List<SiteReportQuestionViewModel>();
                // includeDeleted=true lets deleted questions come back, so ProcessExisting can
                // remove their local copies.
                siteReportQuestions = await _apiService.Get<List<SiteReportQuestionViewModel>>($"SiteReport/Questions/Project/{App.ProjectId}/{App.RoleId}?includeDeleted=true");
                await ProcessSynced(siteReportQuestions);
                SyncComplete();
            }
            catch (Exception ex) 
            {
                // Errors from the request or from storage end here, so callers never see them and
                // SyncSuccessEvent is not published.
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
         
        }

        private async Task ProcessSynced(List<SiteReportQuestionViewModel> siteReportQuestions)
        {
            // The time is stored before the empty check and before any row is written, so an empty
            // response still counts as a sync, and a storage failure below leaves the new time
            // recorded.
            await _lastSyncService.UpdateLastSynced(LastSyncType.SiteReportQuestion, DateTime.UtcNow);

            //there may be now nothing
            if (siteReportQuestions == null || !siteReportQuestions.Any())
                return;

            foreach (var siteReportQuestion in siteReportQuestions)
            {
                // Matching uses the server Id; LocalId plays no part in it.
                var existingSiteReportQuestion = await GetAsync(p => p.Id == siteReportQuestion.Id);

                if (existingSiteReportQuestion != null)
                {
                    await ProcessExisting(existingSiteReportQuestion, siteReportQuestion);
                    continue;
                }

                await ProcessNew(siteReportQuestion);
            }
        }

        private async Task ProcessExisting(SiteReportQuestion existingSiteReportQuestion, SiteReportQuestionViewModel siteReportQuestion)
        {
            // A question deleted on the server is removed locally and not updated.
            if (siteReportQuestion.Deleted)
            {
                await DeleteAsync(existingSiteReportQuestion);
                return;
            }

            // Only Type, Text and ProjectId are copied over, so a question moved to another
            // project keeps its row under the new ProjectId.
            existingSiteReportQuestion.Type = siteReportQuestion.Type;
            existingSiteReportQuestion.Text = siteReportQuestion.Text;
            existingSiteReportQuestion.ProjectId = siteReportQuestion.ProjectId;
            await UpdateAsync(existingSiteReportQuestion);
        }

        private async Task ProcessNew(SiteReportQuestionViewModel siteReportQuestion)
        {
            // A deleted question with no local copy needs nothing, so it is skipped rather than
            // inserted.
            if (siteReportQuestion.Deleted)
                return;

            SiteReportQuestion newSiteReportQuestion = new SiteReportQuestion()
            {
                Id = siteReportQuestion.Id,
                ProjectId = siteReportQuestion.ProjectId,
                Text = siteReportQuestion.Text,
                Type = siteReportQuestion.Type,
            };

            await InsertAsync(newSiteReportQuestion);
        }

        private void SyncComplete()
        {
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }

        public async Task DeleteSiteReportQuestions()
        {
            // Removes every row whose Id is not negative, across all projects.
            await DeleteManyAsync(p => p.Id >= 0);
        }
    }
}
