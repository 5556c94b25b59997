/*
 * Keeps the local store of site form definitions in step with the FormBuilder API and sends
 * filled-in form instances back to it. GetSiteFormsToSync asks the API for the ids of forms
 * changed since the stored last-sync time and queues them through the sync service. SyncSiteForms
 * later drains that queue in chunks, so it relies on GetSiteFormsToSync having run first. For each
 * form the API returns, it inserts, updates or deletes the local form and its questions, then
 * drops the id from the queue. SendSiteFormInstance converts one stored instance to the API view
 * model, posts it, and marks it published or pending for retry. Failures inside the try blocks are
 * published as ExceptionEvent rather than rethrown.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Navigation;
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Views;
using VelneTia.ViewModels.FormBuilder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneTia.Mobile.Services
{
    /// <summary>
    /// Local-storage access for SiteForm rows comes from ServiceBase; the GetAsync, InsertAsync,
    /// UpdateAsync, DeleteAsync and GetAllAsync calls below act on that table.
    /// </summary>
    public class SiteFormService : ServiceBase<SiteForm>, ISiteFormService
    {
        /// <summary>
        /// Collaborators are get-only properties set once in the constructor and never reassigned.
        /// </summary>
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }
        private ISiteFormInstanceService _siteFormInstanceService { get; }
        private ISiteFormQuestionService _siteFormQuestionService { get; }
        private IPhotoService _photoService { get; }
        private ILastSyncService _lastSyncService { get; }
        private ISiteFormSyncService _siteFormSyncService { get; }

        public SiteFormService(
            IApiService apiService,
            IEventAggregator eventAggregator,
            ISiteFormInstanceService siteFormInstanceService,
            ILocalStorage localStorage,
            ISiteFormQuestionService siteFormQuestionService,
            IPhotoService photoService,
            ILastSyncService lastSyncService,
            ISiteFormSyncService siteFormSyncService
            ) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _siteFormInstanceService = siteFormInstanceService;
            _siteFormQuestionService = siteFormQuestionService;
            _photoService = photoService;
            _lastSyncService = lastSyncService;
            _siteFormSyncService = siteFormSyncService;
        }

        /// <summary>
        /// This and the other instance, answer and signature methods that only await the instance
        /// service pass their arguments straight through; the sync and send logic is what this
        /// class adds.
        /// </summary>
        public async Task DeleteSiteFormInstance(SiteFormInstance siteFormInstance)
        {
            await _siteFormInstanceService.DeleteSiteFormInstance(siteFormInstance);
        }

        public async Task<SiteFormInstance> AddSiteFormInstance(SiteFormInstance siteFormInstance)
        {
            return await _siteFormInstanceService.AddSiteFormInstance(siteFormInstance);
        }

        public async Task<List<SiteFormInstance>> GetSiteFormInstances()
        {
            return await _siteFormInstanceService.GetSiteFormInstances();
        }

        public async Task<SiteFormInstance> GetSiteFormInstance(int siteFormInstanceId)
        {
            return await _siteFormInstanceService.GetSiteFormInstance(siteFormInstanceId);
        }

        /// <summary>
        /// With no stored SiteForm sync record, lastSync stays null and the API is asked for every
        /// form id, with no filter.
        /// </summary>
        public async Task GetSiteFormsToSync()
        {
            try
            {
                DateTime? lastSync = null;
                var lastSyncVal = await _lastSyncService.GetLastSynced(LastSyncType.SiteForm);
                if (lastSyncVal != null)
                {
                    lastSync = lastSyncVal.Synced;
                }


                // Taken before the request, so a form changed while it runs is asked for again.
                var synced = DateTime.UtcNow;
                var ids = new List<int>();
                if (lastSync != null)
                {
                    // The "s" format gives year-month-day, a 'T', then hours, minutes and seconds,
                    // with no fraction or zone suffix; escaping turns the colons into %3A so the
                    // value stays a single query parameter.
                    var date = Uri.EscapeDataString(lastSync.Value.ToString("s"));
                    ids = await _apiService.Get<List<int>>($"FormBuilder/Forms/SyncIds?lastSynced={date}");
                }
                else
                {
                    ids = await _apiService.Get<List<int>>($"FormBuilder/Forms/SyncIds");
                }
                // The sync time is only stored once every id is queued, so a failed request (a null
                // reply) or queuing keeps the previous time and the same window is asked for again.
                await SaveFormsToSync(ids);
                if (ids != null) await _lastSyncService.UpdateLastSynced(LastSyncType.SiteForm, synced);
                SyncComplete();
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        private async Task SaveFormsToSync(List<int> formIds)
        {
            // An empty id list still advances the last-sync time.
            if (formIds == null || !formIds.Any())
            {
                return;
            }

            // Ids are queued one at a time, and the sync service skips ids it already holds, so
            // overlapping windows don't queue a form twice.
            foreach (var formId in formIds)
            {
                await _siteFormSyncService.AddSiteFormInstance(formId);
            }
        }

        /// <summary>
        /// A null or empty queue returns at once, before any progress or success event is
        /// published.
        /// </summary>
        public async Task SyncSiteForms()
        {
            var forms = await _siteFormSyncService.GetAll();
            if(forms == null || !forms.Any())
            {
                return;
            }

            // With the default size of 15, a queue of 32 ids becomes three chunks of 15, 15 and 2.
            var formChunks = SplitList(forms.Select(p => p.Id).ToList());
            for (var i = 0; i < formChunks.Count; i++)
            {
                // The counter is shown 1-based, so the first of three chunks reads "1 of 3".
                _eventAggregator.GetEvent<SyncEvent>().Publish(new SyncPayload { Syncing = true, Message = $"Processing Site Form Chunk {i + 1} of {formChunks.Count}" });
                // Download the site form from the API
                // For new forms add it to the local database
                // For existing forms update the local database - Thi would remove all questions so they would need removing first and reinserting after adding the synced questions
                try
                {
                    // The catch below covers one chunk at a time, so a failed request is published
                    // and the loop moves on to the next chunk. Ids from the failed chunk are still
                    // queued and are asked for again on the next run.
                    var sync = await _apiService.Post<List<FormBuilderFormViewModel>>(new SyncFormBuilderFormsViewModel { FormIds = formChunks[i] }, "FormBuilder/Forms/Sync");
                    if (sync != null && sync.Any())
                    {
                        foreach (var form in sync)
                        {
                            // Local forms are stored under the server's Id (see
                            // ProcessNewSyncedForm), so the server id finds the local row
                            // directly.
                            var existingForm = await GetAsync(p => p.Id == form.Id);
                            if (existingForm != null)
                            {
                                await ProcessExistingSyncedForm(existingForm, form);
                            }
                            else
                            {
                                await ProcessNewSyncedForm(form);
                            }
                            // An id leaves the queue only after its form was processed without
                            // throwing, and this includes forms deleted on the server.
                            await _siteFormSyncService.DeleteSiteFormInstance(form.Id);
                        }
                    }
                    // Published once per chunk that didn't throw, even when the API returned no
                    // forms for it.
                    SyncComplete();
                }
                catch (Exception ex)
                {
                    _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                }
            }
        }

        /// <summary>
        /// Splits by GetRange, where the last chunk holds the remainder; an empty list gives no
        /// chunks. nSize is expected to be positive, because i advances by it.
        /// </summary>
        public static List<List<int>> SplitList(List<int> forms, int nSize = 15)
        {
            var ret = new List<List<int>>();
            for (var i = 0; i < forms.Count; i += nSize)
            {
                ret.Add(forms.GetRange(i, Math.Min(nSize, forms.Count - i)));
            }
            return ret;
        }

        /// <summary>
        /// Fills the passed form's Questions, sorted ascending by Order, and returns that same
        /// object. No stored questions gives an empty list, so callers can iterate without a null
        /// check.
        /// </summary>
        private async Task<SiteForm> GetMapped(SiteForm form)
        {   
            var questions = await _siteFormQuestionService.GetQuestionsForForm(form.Id);
            form.Questions = questions != null && questions.Any() ? questions.OrderBy(p => p.Order).ToList() : new List<SiteFormQuestion>();
            return form;
        }

        /// <summary>
        /// Overwrites only the header fields below; the questions are replaced as a whole, not
        /// merged.
        /// </summary>
        private async Task ProcessExistingSyncedForm(SiteForm existingForm, FormBuilderFormViewModel form)
        {
            // Check to see if the form has been deleted. If it has then remove from the database localy.
            if (form.Deleted)
            {
                await this.DeleteAsync(existingForm);
                return;
            }

            // We are updating the form
            existingForm.AssignedProjects = string.Join(",", form.FormProjects.Select(p => p.ProjectId));
            existingForm.Name = form.Name;
            existingForm.SignaturesRequired = form.SignaturesRequired;
            existingForm.Type = form.Type;
            existingForm.Version = form.Version;
            await this.UpdateAsync(existingForm); // Update the base form

            // Remove existing questions for the form
            await _siteFormQuestionService.DeleteQuestionsForForm(existingForm.Id);

            // Add the new questions to the form.
            if (form.FormQuestions != null && form.FormQuestions.Any())
            {
                await _siteFormQuestionService.CreateQuestionsForForm(existingForm.Id, MapQuestionsToLocalQuestions(form.FormQuestions));
            }
        }

        /// <summary>
        /// A form that is deleted on the server and was never stored locally is simply skipped, yet
        /// SyncSiteForms still removes its id from the queue.
        /// </summary>
        private async Task ProcessNewSyncedForm(FormBuilderFormViewModel form)
        {
            // Check to see if the form has been deleted. If it has then skip it.
            if (form.Deleted)
            {
                return;
            }

            // Its a new form
            await this.InsertAsync(new SiteForm
            {
                Id = form.Id,
                AssignedProjects = string.Join(",", form.FormProjects.Select(p => p.ProjectId)),
                Name = form.Name,
                SignaturesRequired = form.SignaturesRequired,
                Type = form.Type,
                Version = form.Version
            });
            // No null check is needed here, because the mapper returns an empty list for null
            // questions.
            await _siteFormQuestionService.CreateQuestionsForForm(form.Id, MapQuestionsToLocalQuestions(form.FormQuestions));
        }

        /// <summary>
        /// Copies the server's question Id and FormId unchanged, so local questions keep server ids
        /// and link to the form by its server Id.
        /// </summary>
        private List<SiteFormQuestion> MapQuestionsToLocalQuestions(IEnumerable<FormBuilderFormQuestionViewModel> questions)
        {
            if (questions == null)
            {
                return new List<SiteFormQuestion>();
            }
            return questions.Select(p => new SiteFormQuestion
            {
                Id = p.Id,
                DateTime = p.DateTime,
                FormId = p.FormId,
                Header = p.Header,
                Images = p.Images,
                Notes = p.Notes,
                Order = p.Order,
                Question = p.Question,
                Signature = p.Signature,
                YesNoNa = p.YesNoNa
            }).ToList();
        }

        /// <summary>
        /// This parameterless overload only signals sync progress; the overload that takes an
        /// instance also marks that instance published.
        /// </summary>
        private void SyncComplete()
        {
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }

        public async Task<List<SiteForm>> GetSiteForms()
        {
            return await GetAllAsync();
        }

        /// <summary>
        /// When no local form matches, callers get a new SiteForm with default values rather than
        /// null.
        /// </summary>
        public async Task<SiteForm> GetSiteForm(int formId)
        {
            var form = await GetAsync(p => p.Id == formId);
            if (form != null)
            {
                return await GetMapped(form);
            }
            return new SiteForm();
        }

        public async Task UpdateSiteFormInstanceAnswer(SiteFormInstanceAnswer answer)
        {
            await _siteFormInstanceService.UpdateSiteFormInstanceAnswer(answer);
        }

        public async Task CreateSiteFormInstanceAnswer(SiteFormInstanceAnswer answer)
        {
            await _siteFormInstanceService.CreateSiteFormInstanceAnswer(answer);
        }




        private bool ValidSiteFormInstance(SiteFormInstance siteFormInstance)
        {
            return true;
        }

        /// <summary>
        /// An id with no stored instance returns silently, with no event. A post that returns null,
        /// a failed validation and any exception all end in SyncFailed, so the instance is kept for
        /// retry rather than lost.
        /// </summary>
        public async Task SendSiteFormInstance(int localId)
        {
            var siteFormInstance = await GetSiteFormInstance(localId);
            if(siteFormInstance == null)
            {
                return;
            }
            try
            {
                if (ValidSiteFormInstance(siteFormInstance))
                {
                    var formInstance = ConvertToFormBuilderFormInstance(siteFormInstance);
                    var response = await _apiService.Post<FormBuilderFormInstanceViewModel>(formInstance, "FormBuilder/FormInstances");
                    if(response == null)
                    {
                        await SyncFailed(siteFormInstance);
                    }
                    else
                    {
                        await SyncComplete(siteFormInstance);
                    }
                }
                else
                {
                    // This exception lands in the catch below, so an invalid form is both marked
                    // pending and published as an exception.
                    throw new Exception("Invalid Form");
                }
            }
            catch (Exception ex)
            {
                await SyncFailed(siteFormInstance);
                // SyncFailed runs before the event, so the instance is already saved as pending
                // when subscribers react.
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }

        }

        /// <summary>
        /// Date and Time are sent only when ShowDateTime is set, and are null otherwise. Missing
        /// photos, signature bytes or signatures become empty collections, not null. Answers,
        /// photos and signatures are LINQ projections, built only when they are enumerated. The
        /// local ProjectId is sent as CompletedProjectId.
        /// </summary>
        private FormBuilderFormInstanceViewModel ConvertToFormBuilderFormInstance(SiteFormInstance siteFormInstance)
        {
            var formInstance = new FormBuilderFormInstanceViewModel
            {
                Answers = siteFormInstance.Answers.Select(p => new FormBuilderFormInstanceAnswerViewModel
                {
                    Date = p.ShowDateTime ? p.Date : (DateTime?)null,
                    NA = p.NA,
                    No = p.No,
                    NotesText = p.NotesText,
                    PhotosTaken =  p.PhotosTaken == null || !p.PhotosTaken.Any() ? new List<FormBuilderFormInstanceAnswerPhotoViewModel>() : p.PhotosTaken.Select(q => 
                    new FormBuilderFormInstanceAnswerPhotoViewModel
                    {
                        Photo = q.Bytes
                    }),
                    Question = p.Question,
                    QuestionId = p.QuestionId,
                    SignatureBytes = p.SignatureBytes != null && p.SignatureBytes.Any() ? p.SignatureBytes : new byte[0],
                    SignatureName = p.SignatureName,
                    Time = p.ShowDateTime ? p.Time : (TimeSpan?)null,
                    Yes = p.Yes,
                    DateTime = p.DateTime,
                    Notes = p.Notes,
                    Photos = p.Photos,
                    Signature = p.Signature,
                    YesNoNa = p.YesNoNa
                }),
                DateAdded = siteFormInstance.DateAdded,
                DateCompleted = siteFormInstance.DateCompleted,
                FormId = siteFormInstance.FormId,
                FormName = siteFormInstance.FormName,
                Signatures = siteFormInstance.Signatures == null || !siteFormInstance.Signatures.Any() ? new List<FormBuilderFormInstanceSignatureViewModel>() : siteFormInstance.Signatures.Select(q => new FormBuilderFormInstanceSignatureViewModel { Name = q.Name, Signature = q.Signature }),
                MobileFormId = siteFormInstance.MobileFormId,
                CompletedProjectId = siteFormInstance.ProjectId,
                Location = siteFormInstance.Location
            };
            return formInstance;
        }

        /// <summary>
        /// Pending is cleared and Published set before the row is saved, then SyncSuccessEvent is
        /// raised.
        /// </summary>
        private async Task SyncComplete(SiteFormInstance siteFormInstance)
        {
            siteFormInstance.Pending = false;
            siteFormInstance.Published = true;
            siteFormInstance.Complete = true;
            await _siteFormInstanceService.Update(siteFormInstance);
            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }

        /// <summary>
        /// Complete is set as well, so a failed send still counts as finished locally; Pending and
        /// LastTried mark it for retry.
        /// </summary>
        private async Task SyncFailed(SiteFormInstance siteFormInstance)
        {
            // Set only on the first failure, so it keeps when the instance first became pending
            // while LastTried moves on each attempt.
            if (!siteFormInstance.PendingCreated.HasValue)
            {
                siteFormInstance.PendingCreated = DateTime.Now;
            }
            siteFormInstance.Pending = true;
            siteFormInstance.Complete = true;
            siteFormInstance.LastTried = DateTime.Now;
            await _siteFormInstanceService.Update(siteFormInstance);
        }

        public async Task<List<SiteFormInstance>> GetPendingSiteFormInstances()
        {
            return await _siteFormInstanceService.GetPendingSiteFormInstances();
        }

        /// <summary>
        /// Sends one instance at a time. SendSiteFormInstance catches errors from its own post, so
        /// one failing instance doesn't stop the rest.
        /// </summary>
        public async Task SendPendingSiteFormInstances()
        {
            var pendingForms = await GetPendingSiteFormInstances();
            foreach (var form in pendingForms)
            {
                await SendSiteFormInstance(form.LocalId);
            }
        }

        public async Task DeleteSiteFormInstanceSignature(SiteFormInstanceSignature signature)
        {
            await _siteFormInstanceService.DeleteSiteFormInstanceSignature(signature);
        }

        public async Task<List<SiteFormInstanceSignature>> GetSiteFormInstanceSignatures(int instanceId)
        {
            return await _siteFormInstanceService.GetSiteFormInstanceSignatures(instanceId);
        }

        public async Task AddSiteFormInstanceSignature(SiteFormInstanceSignature siteFormInstanceSignature)
        {
            await _siteFormInstanceService.AddSiteFormInstanceSignature(siteFormInstanceSignature);
        }

        public async Task CompleteSiteFormInstance(SiteFormInstance siteFormInstance)
        {
            await _siteFormInstanceService.CompleteSiteFormInstance(siteFormInstance);
        }
    }
}
