/*
 * Handles task briefs filled in on the device and sends them to the server. GetTaskBriefsFromApi
 * and GetTaskBriefDataFromApi read the brief list and a brief's document bytes, returning empty
 * results after publishing an ExceptionEvent on failure. SendTaskBrief stamps the end time, saves
 * the brief, gathers its employee signatures, validates them and posts everything as one
 * SignableBriefInstance. On success the local brief and its signatures are deleted; on failure the
 * brief is kept and flagged Pending. SendPendingTaskBriefs replays every flagged brief through the
 * same path.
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
    public class TaskBriefService : ServiceBase<TaskBrief>, ITaskBriefService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }
        private IEmployeeSignatureService _employeeSignatureService { get; }

        public TaskBriefService(
            IApiService apiService,
            IEventAggregator eventAggregator,
            ILocalStorage localStorage,
            IEmployeeSignatureService employeeSignatureService
            ) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _employeeSignatureService = employeeSignatureService;
        }

        public async Task<List<SignableBriefViewModel>> GetTaskBriefsFromApi(int projectId)
        {
            try
            {
                var briefingTypes = await _apiService.Get<List<SignableBriefTypeViewModel>>(
                    "SignableBriefType"
                );

                // The same name lookup as the document sync, but a missing "Task Brief" type
                // yields an empty list instead of an error.
                var briefingType = briefingTypes.FirstOrDefault(p => p.Name == "Task Brief");

                if (briefingType == null)
                {
                    return new List<SignableBriefViewModel>();
                }

                // Always fetches the full list for the project, with no lastSynced filter.
                return await _apiService.Get<List<SignableBriefViewModel>>($"SignableBrief/Project/{projectId}/Type/{briefingType.Id}");
            }
            catch(Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return new List<SignableBriefViewModel>();
            }
        }

        public async Task<byte[]> GetTaskBriefDataFromApi(int id)
        {
            try
            {
                // On failure the exception is published and an empty array is returned in place of
                // the document bytes.
                return await _apiService.GetBytes($"SignableBrief/ReadDocument/{id}");
            }
            catch(Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return new byte[0];
            }
        }

        public async Task UpdateTaskBrief(TaskBrief taskBrief)
        {
            // LocalId 0 means the brief was never stored, so it is inserted rather than updated.
            if (taskBrief.LocalId == 0)
            {
                await InsertAsync(taskBrief);
                return;
            }

            await UpdateAsync(taskBrief);
        }

        public async Task<TaskBrief> GetTaskBriefByTaskBriefId(int id)
        {
            return await GetAsync(p => p.Id == id);
        }

        /// <summary>
        /// Removes the brief and then every signature stored under the same brief Id, so a sent
        /// brief leaves nothing of itself behind locally.
        /// </summary>
        public async Task DeleteTaskBrief(int id)
        {
            var taskBrief = await GetAsync(p => p.Id == id);
            await DeleteAsync(taskBrief);
            _employeeSignatureService.DeleteEmployeeSignaturesBySignableBriefId(id);
        }

        public async Task SendTaskBrief(int id)
        {
            var taskBrief = await GetTaskBriefByTaskBriefId(id);
            // The end time is saved before validation and sending, so even a failed attempt keeps
            // the time the brief was closed. A retry keeps the first stamp.
            if (taskBrief.End == default(DateTime))
                taskBrief.End = DateTime.Now;

            await UpdateTaskBrief(taskBrief);

            var taskBriefSignatures = await _employeeSignatureService.GetEmployeeSignaturesBySignableBriefId(id);
            try
            {
                // A failed check throws into the catch below, which marks the brief Pending like
                // any other failed send, so SendPendingTaskBriefs will try it again.
                if (!ValidateTaskBrief(taskBrief, taskBriefSignatures))
                {
                    throw new Exception("Briefing Error");
                }

                var signatureBriefInstance = ConvertCompleteTaskBriefToSignableInstance(taskBrief, taskBriefSignatures);

                var response = await _apiService.Post<object>(signatureBriefInstance, "SignableBriefInstance");

                // A null reply counts as a failed send but raises no exception, so no
                // ExceptionEvent is published for it.
                if (response == null)
                {
                    await SyncFailed(taskBrief);
                    return;
                }

                await SyncComplete(taskBrief);
            }
            catch(Exception ex)
            {
                await SyncFailed(taskBrief);
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        /// <summary>
        /// A brief can only be sent with at least one employee signature.
        /// </summary>
        private bool ValidateTaskBrief(TaskBrief taskBrief, List<EmployeeSignature> taskBriefSignatures)
        {
            if (taskBrief == null)
            {
                return false;
            }

            if (taskBriefSignatures == null || !taskBriefSignatures.Any())
            {
                return false;
            }

            return true;
        }

        private async Task SyncComplete(TaskBrief taskBrief)
        {
            // The brief is deleted only after the server accepted the post.
            await DeleteTaskBrief(taskBrief.Id);
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }

        private async Task SyncFailed(TaskBrief taskBrief)
        {
            // PendingCreated keeps the first failure while LastTried moves on with each one;
            // failures at 09:00 and 09:30 leave PendingCreated at 09:00 and LastTried at 09:30.
            if (taskBrief.PendingCreated == null)
            {
                taskBrief.PendingCreated = DateTime.Now;
            }
            taskBrief.Pending = true;
            taskBrief.LastTried = DateTime.Now;

            await UpdateTaskBrief(taskBrief);
        }

        /// <summary>
        /// Start and End are converted with ToUniversalTime, but BriefingDate is Start's own
        /// calendar date; a brief started at 00:30 local time one hour ahead of UTC has a
        /// BriefingDate one day after its UTC start.
        /// </summary>
        private SignableBriefInstanceViewModel ConvertCompleteTaskBriefToSignableInstance(TaskBrief taskBrief, List<EmployeeSignature> employeeSignatures)
        {
            return new SignableBriefInstanceViewModel
            {
                SignableBriefId = taskBrief.Id,
                BriefingDate = taskBrief.Start.Date,
                StartDateTime = taskBrief.Start.ToUniversalTime(),
                EndDateTime = taskBrief.End.ToUniversalTime(),
                SignableBriefSignatures = employeeSignatures.Select(p => new SignableBriefSignatureViewModel
                {
                    EmployeeId = p.EmployeeId,
                    CompletedBy = p.CompletedBy,
                    Forename = p.FirstName,
                    Surname = p.Surname,
                    Cscs = p.Cscs,
                    FileBytes = p.Signature,
                }).ToList()
            };
        }

        /// <summary>
        /// Reads the whole table and filters Pending in memory.
        /// </summary>
        public async Task<List<TaskBrief>> GetPendingTaskBriefs()
        {
            var taskBriefs = await GetAllAsync();
            return taskBriefs.Where(p => p.Pending).ToList();
        }

        /// <summary>
        /// Sends one brief at a time in storage order; failures caught inside SendTaskBrief's try
        /// only mark that brief, so they do not stop the loop.
        /// </summary>
        public async Task SendPendingTaskBriefs()
        {
            var taskBriefs = await GetAllAsync();
            taskBriefs = taskBriefs.Where(p => p.Pending).ToList();
            foreach (var taskBrief in taskBriefs)
            {
                await SendTaskBrief(taskBrief.Id);
            }
        }
    }
}
