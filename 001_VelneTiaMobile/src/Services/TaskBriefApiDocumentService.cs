/*
 * Mirrors the server's "Task Brief" signable briefs into local storage. SyncTaskBriefApiDocuments
 * reads the last recorded TaskBrief sync time and looks up the briefing type's id. It then fetches
 * either every brief for the current project or only those changed since that time.
 * ProcessSyncedDocuments matches each brief to a local record by server Id and deletes, updates or
 * inserts it, storing the name with an empty Document. Failures in the sync are published as an
 * ExceptionEvent rather than thrown; the other public methods are plain lookups, saves and deletes
 * on the local table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;

namespace VelneTia.Mobile.Services
{
    /// <summary>
    /// Records are matched to server briefs through Id, while LocalId is the local storage key; a
    /// LocalId of 0 marks a record that has not been stored yet.
    /// </summary>
    public class TaskBriefApiDocumentService : ServiceBase<TaskBriefApiDocument>, ITaskBriefApiDocumentService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }
        private ILastSyncService _lastSyncService { get; }

        public TaskBriefApiDocumentService(
            IApiService apiService,
            IEventAggregator eventAggregator,
            ILocalStorage localStorage,
            ILastSyncService lastSyncService) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _lastSyncService = lastSyncService;
        }

        public async Task SyncTaskBriefApiDocuments()
        {
            try
            {
                // Stays null when no sync has been recorded, which selects the full, unfiltered
                // download below.
                DateTime? lastSync = null;
                var lastSynced = await _lastSyncService.GetLastSynced(LastSyncType.TaskBrief);

                if (lastSynced != null)
                {
                    lastSync = lastSynced.Synced;
                }

                // Taken before the request, so a change made while it runs is asked for again.
                var synced = DateTime.UtcNow;
                var taskBriefs = new List<SignableBriefViewModel>();

                var briefingTypes = await _apiService.Get<List<SignableBriefTypeViewModel>>(
                    "SignableBriefType"
                );

                // The type is found by exact display name; with no match the exception below ends
                // the sync in the catch block, so no records and no sync time are written.
                var briefingType = briefingTypes.FirstOrDefault(p => p.Name == "Task Brief");

                if (briefingType == null)
                {
                    throw new Exception("No Briefing types found");
                }

                if (lastSync != null)
                {
                    // The sortable "s" format (yyyy-MM-ddTHH:mm:ss, no offset) is escaped so its
                    // colons survive as a query value.
                    var lastSyncedDateString = Uri.EscapeDataString(lastSync.Value.ToString("s"));
                    // Only briefs for App.ProjectId are requested, which UserService sets on
                    // sign-in; the lastSynced form asks the server for just the briefs changed
                    // after that time.
                    taskBriefs = await _apiService.Get<List<SignableBriefViewModel>>($"SignableBrief/Project/{App.ProjectId}/Type/{briefingType.Id}?lastSynced={lastSyncedDateString}");
                }
                else
                {
                    taskBriefs =
                        await _apiService.Get<List<SignableBriefViewModel>>($"SignableBrief/Project/{App.ProjectId}/Type/{briefingType.Id}");
                }

                await ProcessSyncedDocuments(taskBriefs);
                // Stored once every record is written; a failed request (a null reply) keeps the old time.
                if (taskBriefs != null) await _lastSyncService.UpdateLastSynced(LastSyncType.TaskBrief, synced);

                // Reached whenever no exception occurred, including after a null or empty reply.
                SyncComplete();
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        private async Task ProcessSyncedDocuments(List<SignableBriefViewModel> taskBriefApiDocuments)
        {
            // A null reply and an empty list both leave local storage untouched.
            if (taskBriefApiDocuments == null || !taskBriefApiDocuments.Any())
            {
                return;
            }

            foreach (var taskBriefApiDocument in taskBriefApiDocuments)
            {
                // One local lookup per brief, so a reply of n briefs costs n reads plus up to n
                // writes or deletes.
                var existingTaskBriefApiDocument =
                    await GetAsync(p => p.Id == taskBriefApiDocument.Id);

                if (existingTaskBriefApiDocument != null)
                {
                    await ProcessExistingSyncedDocument(existingTaskBriefApiDocument, taskBriefApiDocument);
                }
                else
                {
                    await ProcessNewSyncedDocument(taskBriefApiDocument);
                }
            }
        }

        private async Task ProcessExistingSyncedDocument(TaskBriefApiDocument existingTaskBriefApiDocument, SignableBriefViewModel taskBriefApiDocument)
        {
            // A brief deleted on the server removes the local copy, and no update follows.
            if (taskBriefApiDocument.Deleted)
            {
                await DeleteAsync(existingTaskBriefApiDocument);
                return;
            }

            existingTaskBriefApiDocument.Name = taskBriefApiDocument.FileName;
            // Every update replaces the stored Document with an empty array, whatever bytes the
            // record held before.
            existingTaskBriefApiDocument.Document = new byte[0];

            await UpdateAsync(existingTaskBriefApiDocument);
        }

        private async Task ProcessNewSyncedDocument(SignableBriefViewModel taskBriefApiDocument)
        {
            // A document deleted on the server that was never held locally is skipped.
            if (taskBriefApiDocument.Deleted)
            {
                return;
            }

            var bytes = new byte[0];
            await InsertAsync(new TaskBriefApiDocument
            {
                Id = taskBriefApiDocument.Id,
                Name = taskBriefApiDocument.FileName,
                Document = bytes
            });
        }

        private void SyncComplete()
        {
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }

        /// <summary>
        /// LocalId 0 means the record was never stored, so it is inserted; any other value updates
        /// the existing row.
        /// </summary>
        public async Task Update(TaskBriefApiDocument taskBriefApiDocument)
        {
            if (taskBriefApiDocument.LocalId == 0)
            {
                await InsertAsync(taskBriefApiDocument);
                return;
            }

            await UpdateAsync(taskBriefApiDocument);
        }

        public async Task<TaskBriefApiDocument> GetByTaskBriefId(int id)
        {
            return await GetAsync(p => p.Id == id);
        }

        public async Task<List<TaskBriefApiDocument>> GetTaskBriefs()
        {
            return await GetAllAsync();
        }

        /// <summary>
        /// The server Id is resolved to the stored record first, because DeleteAsync takes the
        /// record itself.
        /// </summary>
        public async Task DeleteTaskBrief(int id)
        {
            var taskBrief = await GetByTaskBriefId(id);
            await DeleteAsync(taskBrief);
        }
    }
}
