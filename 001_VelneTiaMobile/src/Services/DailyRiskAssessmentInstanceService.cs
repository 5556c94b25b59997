/*
 * Manages locally stored daily risk assessments and uploads them to the API.
 * GetDailyRiskAssessmentById builds an assessment together with its document answers and work
 * activities, taken from the sibling services. SendDailyRiskAssessment stamps an end time, loads
 * the signatures, validates, converts everything to a NewDailyRiskAssessmentInstanceViewModel
 * (adding a PPE photo when one exists) and posts it. On success it deletes the assessment and its
 * child records and publishes SyncSuccessEvent. On failure it marks the assessment Pending with
 * retry timestamps, and SendPendingDailyRiskAssessments retries each pending one through the same
 * path.
 */
using Prism.Events;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class DailyRiskAssessmentInstanceService : ServiceBase<DailyRiskAssessment>, IDailyRiskAssessmentInstanceService
    {
        IApiService _apiService { get; }
        IEventAggregator _eventAggregator { get; }
        IEmployeeSignatureService _employeeSignatureService { get; }
        IDailyRiskAssessmentDocumentAnswerService _dailyRiskAssessmentDocumentAnswerService { get; }
        IDailyRiskAssessmentWorkActivityService _dailyRiskAssessmentWorkActivityService { get; }
        IPPEPhotoService _ppePhotoService { get; }
        IPhotoService _photoService { get; }
        public DailyRiskAssessmentInstanceService(IApiService apiService, IEventAggregator eventAggregator, ILocalStorage localStorage, IEmployeeSignatureService employeeSignatureService, IDailyRiskAssessmentDocumentAnswerService dailyRiskAssessmentDocumentAnswerService, IDailyRiskAssessmentWorkActivityService dailyRiskAssessmentWorkActivityService, IPPEPhotoService ppePhotoService, IPhotoService photoService) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _employeeSignatureService = employeeSignatureService;
            _dailyRiskAssessmentDocumentAnswerService = dailyRiskAssessmentDocumentAnswerService;
            _dailyRiskAssessmentWorkActivityService = dailyRiskAssessmentWorkActivityService;
            _ppePhotoService = ppePhotoService;
            _photoService = photoService;
        }

        public async Task UpdateDailyRiskAssessmentInstance(DailyRiskAssessment dailyRiskAssessmentInstance)
        {
            await UpdateAsync(dailyRiskAssessmentInstance);
        }

        public async Task AddDailyRiskAssessmentInstance(DailyRiskAssessment dailyRiskAssessmentInstance)
        {
            await InsertAsync(dailyRiskAssessmentInstance);
        }

        public async Task DeleteDailyRiskAssessmentInstance(DailyRiskAssessment dailyRiskAssessmentInstance)
        {
            await DeleteAsync(dailyRiskAssessmentInstance);
        }


        public async Task<List<DailyRiskAssessment>> GetOpenDailyRiskAssessments()
        {
            var allDailyRiskAssessmentInstances = await GetAllAsync();
            // An assessment counts as open while it has no EndDateTime and is not Pending.
            // SendDailyRiskAssessment sets EndDateTime before posting, so any assessment that has
            // been sent, successfully or not, drops out of this list.
            return allDailyRiskAssessmentInstances.FindAll(p => (p.EndDateTime == null && !p.Pending));
        }

        public async Task<DailyRiskAssessment> GetDailyRiskAssessmentById(int id)
        {
            var dailyRiskAssessment = await GetAsync(p => p.LocalId == id);

            // Child collections are loaded by the assessment's LocalId. A null child result is
            // replaced with an empty list, so the conversion step can enumerate both collections
            // without null checks.
            var dailyRiskAssessmentAnswers = await _dailyRiskAssessmentDocumentAnswerService.GetDailyRiskAssessmentDocumentAnswersByDailyRiskAssessmentId(id);
            if (dailyRiskAssessmentAnswers != null)
            {
                dailyRiskAssessment.DailyRiskAssessmentDocumentAnswers = dailyRiskAssessmentAnswers;
            }
            else
            {
                dailyRiskAssessment.DailyRiskAssessmentDocumentAnswers = new List<DailyRiskAssessmentDocumentAnswer>();
            }

            var dailyRiskAssessmentWorkActivities = await _dailyRiskAssessmentWorkActivityService.GetDailyRiskAssessmentWorkActivitiesByDailyRiskAssessmentId(id);
            if (dailyRiskAssessmentWorkActivities != null)
            {
                dailyRiskAssessment.DailyRiskAssessmentWorkActivities = dailyRiskAssessmentWorkActivities;
            }
            else
            {
                dailyRiskAssessment.DailyRiskAssessmentWorkActivities = new List<DailyRiskAssessmentWorkActivity>();
            }

            return dailyRiskAssessment;
        }

        public async Task SendDailyRiskAssessment(int id)
        {
            var dailyRiskAssessment = await GetDailyRiskAssessmentById(id);
            // The end time is set only once and saved before validation, so a retried pending
            // assessment keeps its first completion time rather than the time of the retry.
            if (!dailyRiskAssessment.EndDateTime.HasValue)
            {
                dailyRiskAssessment.EndDateTime = DateTime.Now;
                await UpdateAsync(dailyRiskAssessment);
            }
            // Signatures are not attached to the assessment. They are loaded separately and passed
            // to both validation and conversion.
            var dailyRiskAssessmentSignatures = await _employeeSignatureService.GetEmployeeSignaturesByDailyRiskAssessmentId(id);

            // Any exception in this block, including the validation failure thrown below, a
            // conversion error or a failing API call, goes to SyncFailed and is then published as
            // an ExceptionEvent to its subscribers.
            try
            {
                if (!ValidateDailyRiskAssessment(dailyRiskAssessment, dailyRiskAssessmentSignatures))
                {
                    throw new Exception("Daily Risk Assessment Error");
                }

                var signableDailyRiskAssessment = await ConvertCompleteDailyRiskAssessmentToSignableInstance(dailyRiskAssessment, dailyRiskAssessmentSignatures);
                var result = await _apiService.Post<object>(signableDailyRiskAssessment, $"DailyRiskAssessmentInstance");
                // A null response is treated as a failed upload without an exception. The
                // assessment is marked pending, but no ExceptionEvent is published.
                if (result == null)
                {
                    await SyncFailed(dailyRiskAssessment);
                }
                else
                {
                    await SyncComplete(dailyRiskAssessment);
                }

            }
            catch (Exception ex)
            {
                await SyncFailed(dailyRiskAssessment);
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }

        }

        private bool ValidateDailyRiskAssessment(DailyRiskAssessment dailyRiskAssessment, List<EmployeeSignature> dailyRiskAssessmentSignatures)
        {
            // Requires the assessment, both child collections and at least one signature. Empty
            // answer or activity lists still pass; only a missing list or no signatures fails.
            if (dailyRiskAssessment == null)
            {
                return false;
            }
            if (dailyRiskAssessment.DailyRiskAssessmentDocumentAnswers == null || dailyRiskAssessment.DailyRiskAssessmentWorkActivities == null)
            {
                return false;
            }
            if (dailyRiskAssessmentSignatures == null || !dailyRiskAssessmentSignatures.Any())
            {
                return false;
            }

            return true;
        }

        private async Task<NewDailyRiskAssessmentInstanceViewModel> ConvertCompleteDailyRiskAssessmentToSignableInstance(DailyRiskAssessment dailyRiskAssessment, List<EmployeeSignature> dailyRiskAssessmentSignatures)
        {
            // Times are converted to UTC here, a missing SiteId becomes 0, and each work
            // activity's hazard-to-control-measures map is turned into a sequence of key/value
            // pairs.
            var dailyRiskAssessmentInstance = new NewDailyRiskAssessmentInstanceViewModel
            {
                SiteId = (dailyRiskAssessment.SiteId.HasValue) ? dailyRiskAssessment.SiteId.Value : 0,
                ProjectId = dailyRiskAssessment.ProjectId,
                FirstAiderId = dailyRiskAssessment.FirstAiderId,
                FireWardenId = dailyRiskAssessment.FireWardenId,
                StartDateTime = dailyRiskAssessment.StartDateTime.HasValue ? dailyRiskAssessment.StartDateTime.Value.ToUniversalTime() : (DateTime?)null,
                EndDateTime = dailyRiskAssessment.EndDateTime.HasValue ? dailyRiskAssessment.EndDateTime.Value.ToUniversalTime() : (DateTime?)null,
                DailyRiskAssessmentWorkActivities = dailyRiskAssessment.DailyRiskAssessmentWorkActivities.Select(p =>
                    new DailyRiskAssessmentWorkActivityViewModel
                    {
                        WorkActivity = p.Name,
                        HarzardsIncControls = p.HazardControlMeasures.Select(q => new KeyValuePair<string, IEnumerable<string>>(q.Key, q.Value)),
                    }).ToList(),
                DailyRiskAssessmentSignatures = dailyRiskAssessmentSignatures.Select(p =>
                new NewDailyRiskAssessmentSignatureViewModel
                {
                    EmployeeId = p.EmployeeId,
                    FileBytes = p.Signature,
                    CompletedBy = p.CompletedBy,
                    Forename = p.FirstName,
                    Surname = p.Surname,
                }).ToList(),
            };


            /* Create Attached 'Documents' */
            dailyRiskAssessmentInstance.DailyRiskAssessmentDocumentAnswers = dailyRiskAssessment.DailyRiskAssessmentDocumentAnswers.GroupBy(p => p.Key).Select(p => new KeyValuePair<string, ICollection<DailyRiskAssessmentDocumentAnswerViewModel>>(p.Key, p.Select(q => new DailyRiskAssessmentDocumentAnswerViewModel
            {
                HazardQuestion = q.HazardQuestion,
                HazardAnswer = q.HazardAnswer,
                ControlMeasures = q.ControlMeasures,
            }).ToList())).ToList();

            // Answers were grouped by Key above into one collection per document. For example,
            // three answers keyed "PPE" and two keyed "Noise" give two entries, holding three and
            // two view models. A stored PPE photo is added only when a "PPE" group exists;
            // otherwise it is not sent.
            var ppePhoto = await _ppePhotoService.GetPPEPhoto(dailyRiskAssessment.LocalId);
            if (ppePhoto != null)
            {
                var ppeDocumentQuestions = dailyRiskAssessmentInstance.DailyRiskAssessmentDocumentAnswers.FirstOrDefault(p => p.Key == "PPE");
                // FirstOrDefault over KeyValuePair structs returns a default pair, not null, when
                // no group matches, so the check is made on Value instead.
                if (ppeDocumentQuestions.Value != null)
                {
                    byte[] image;
                    // The whole image file is read into bytes and the stream is closed. The bytes
                    // are then appended to the PPE group as an extra answer whose question is
                    // "Photo" and whose Image holds the bytes.
                    using (var stream = File.OpenRead(ppePhoto.ImagePath))
                    {
                        image = await ImageConverter.ReadFully(stream);
                    }
                    ppeDocumentQuestions.Value.Add(new DailyRiskAssessmentDocumentAnswerViewModel
                    {
                        HazardQuestion = "Photo",
                        Image = image,
                    });
                }
            }

            return dailyRiskAssessmentInstance;
        }

        private async Task SyncComplete(DailyRiskAssessment dailyRiskAssessment)
        {
            // Runs only after the API returned a non-null result. The local PPE photo and the
            // assessment with all its children are removed, so a sent assessment is not sent
            // again.
            await _ppePhotoService.DeletePPEPhoto(dailyRiskAssessment.LocalId);
            await DeleteDailyRiskAssessmentInstanceById(dailyRiskAssessment.LocalId);
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }

        private async Task SyncFailed(DailyRiskAssessment dailyRiskAssessment)
        {
            // PendingCreated records the first failure and is never overwritten, while LastTried
            // is refreshed on every attempt. Setting Pending makes the record visible to
            // GetPendingDailyRiskAssessments and SendPendingDailyRiskAssessments.
            if (!dailyRiskAssessment.PendingCreated.HasValue)
            {
                dailyRiskAssessment.PendingCreated = DateTime.Now;
            }
            dailyRiskAssessment.Pending = true;
            dailyRiskAssessment.LastTried = DateTime.Now;
            await UpdateDailyRiskAssessmentInstance(dailyRiskAssessment);
        }

        public async Task DeleteDailyRiskAssessmentInstanceById(int dailyRiskAssessmentId)
        {
            // Reloads the assessment through GetDailyRiskAssessmentById, so the id must belong to
            // a stored record. Child records (work activities, document answers, signatures) are
            // deleted first, each keyed by LocalId, and then the assessment itself.
            var dailyRiskAssessmentInstance = await GetDailyRiskAssessmentById(dailyRiskAssessmentId);
            await _dailyRiskAssessmentWorkActivityService.DeleteManyDailyRiskAssessmentWorkActivitiesByDailyRiskAssessmentId(dailyRiskAssessmentInstance.LocalId);
            await _dailyRiskAssessmentDocumentAnswerService.DeleteManyDailyRiskAssessmentDocumentAnswersByDailyRiskAssessmentId(dailyRiskAssessmentInstance.LocalId);
            await _employeeSignatureService.DeleteEmployeeSignaturesByDailyRiskAssessmentId(dailyRiskAssessmentInstance.LocalId);
            await DeleteAsync(dailyRiskAssessmentInstance);
        }

        public async Task<List<DailyRiskAssessment>> GetPendingDailyRiskAssessments()
        {
            return (await GetAllAsync()).Where(p => p.Pending).ToList();
        }

        public async Task SendPendingDailyRiskAssessments()
        {
            // Pending assessments are retried one after another. Each call runs the full send
            // path, so a success deletes that record and a repeated failure only updates
            // LastTried.
            var pendingDailyRiskAssessments = await GetAllAsync();
            pendingDailyRiskAssessments = pendingDailyRiskAssessments.Where(p => p.Pending).ToList();
            foreach (var pendingDailyRiskAssessment in pendingDailyRiskAssessments)
            {
                await SendDailyRiskAssessment(pendingDailyRiskAssessment.LocalId);
            }
        }
    }
}
