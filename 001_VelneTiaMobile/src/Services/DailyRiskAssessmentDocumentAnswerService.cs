/*
 * Keeps the locally stored answers of daily risk assessment documents. It inserts or updates an
 * answer by its DocumentAnswerId, reads answers by LocalId or by parent assessment id, and deletes
 * them one at a time or in bulk. Both read methods pass their results through MapControlMeasures,
 * which fills each answer's ControlMeasures from the control measure service, so returned answers
 * carry their measures as plain strings. The ServiceBase helpers GetAsync, InsertAsync,
 * UpdateAsync, DeleteAsync and DeleteManyAsync do the storage work.
 */
using Prism.Events;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class DailyRiskAssessmentDocumentAnswerService : ServiceBase<DailyRiskAssessmentDocumentAnswer>, IDailyRiskAssessmentDocumentAnswerService
    {
        IApiService _apiService { get; }
        IEventAggregator _eventAggregator { get; }
        IControlMeasureService _controlMeasureService { get; }

        public DailyRiskAssessmentDocumentAnswerService(IApiService apiService, IEventAggregator eventAggregator, ILocalStorage localStorage, IControlMeasureService controlMeasureService) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _controlMeasureService = controlMeasureService;
        }

        /* Updates an existing instance of a DailyRiskAssessmentDocumentAnswer */
        public async Task UpdateDailyRiskAssessmentDocumentAnswer(DailyRiskAssessmentDocumentAnswer riskAssessmentDocumentAnswer)
        {
            // Matches on DocumentAnswerId rather than LocalId, so an incoming answer with an
            // already stored document answer id replaces that record instead of adding a second
            // row.
            var savedRiskAssessmentDocumentAnswer = await GetAsync(p => p.DocumentAnswerId == riskAssessmentDocumentAnswer.DocumentAnswerId);
            if (savedRiskAssessmentDocumentAnswer == null)
            {
                await InsertAsync(riskAssessmentDocumentAnswer);
            }
            else
            {
                // Only HazardAnswer, HazardQuestion and Key are copied onto the stored record.
                // Other fields of the incoming object, such as DailyRiskAssessmentId or
                // ControlMeasures, keep their stored values.
                savedRiskAssessmentDocumentAnswer.HazardAnswer = riskAssessmentDocumentAnswer.HazardAnswer;
                savedRiskAssessmentDocumentAnswer.HazardQuestion = riskAssessmentDocumentAnswer.HazardQuestion;
                savedRiskAssessmentDocumentAnswer.Key = riskAssessmentDocumentAnswer.Key;
                await UpdateAsync(savedRiskAssessmentDocumentAnswer);
            }
        }

        public async Task<List<DailyRiskAssessmentDocumentAnswer>> GetDailyRiskAssessmentDocumentAnswersByDailyRiskAssessmentId(int dailyRiskAssessmentId)
        {
            // Loads every stored answer and filters in memory. A null or empty store gives a new
            // empty list, never null, so callers can iterate the result directly.
            var allAnswers = await GetAllAsync();
            if (allAnswers != null && allAnswers.Any())
            {
                var filteredAnswers = allAnswers.Where(p => p.DailyRiskAssessmentId == dailyRiskAssessmentId).ToList();
                filteredAnswers = await MapControlMeasures(filteredAnswers);
                return filteredAnswers;
            }
            else
            {
                return new List<DailyRiskAssessmentDocumentAnswer>();
            }
        }


        public async Task<DailyRiskAssessmentDocumentAnswer> GetDailyRiskAssessmentDocumentAnswer(int dailyRiskAssessmentDocumentAnswerId)
        {
            // Looks up by LocalId, while the update and delete-by-id methods key on
            // DocumentAnswerId. When nothing matches, a new blank answer is returned instead of
            // null.
            var dailyRiskAssessmentDocumentAnswer = await GetAsync(p => p.LocalId == dailyRiskAssessmentDocumentAnswerId);
            if (dailyRiskAssessmentDocumentAnswer != null)
            {
                // Wraps the single answer in a list so it can reuse MapControlMeasures, then takes
                // the first element back out.
                var result = new List<DailyRiskAssessmentDocumentAnswer>();
                result.Add(dailyRiskAssessmentDocumentAnswer);
                return (await MapControlMeasures(result)).FirstOrDefault();
            }
            else
            {
                return new DailyRiskAssessmentDocumentAnswer();
            }
        }


        /// <summary>
        /// Changes each answer in place and returns the same list instance. Measures are fetched
        /// one answer at a time, so five answers mean five awaited calls. Each control measure
        /// entry is reduced to its Value string, and a null result becomes an empty list, so
        /// ControlMeasures is never left null.
        /// </summary>
        private async Task<List<DailyRiskAssessmentDocumentAnswer>> MapControlMeasures(List<DailyRiskAssessmentDocumentAnswer> dailyRiskAssessmentDocumentAnswers)
        {
            foreach (var dailyRiskAssessmentDocumentAnswer in dailyRiskAssessmentDocumentAnswers)
            {
                var dailyRiskAssessmentControlMeasures = await _controlMeasureService.GetControlMeasuresByDailyRiskAssessmentDocumentAnswer(dailyRiskAssessmentDocumentAnswer.DocumentAnswerId);
                if (dailyRiskAssessmentControlMeasures != null)
                {
                    dailyRiskAssessmentDocumentAnswer.ControlMeasures = dailyRiskAssessmentControlMeasures.Select(p => p.Value).ToList();
                }
                else
                {
                    dailyRiskAssessmentDocumentAnswer.ControlMeasures = new List<string>();
                }
            }
            return dailyRiskAssessmentDocumentAnswers;
        }

        public async Task DeleteDailyRiskAssessmentDocumentAnswer(DailyRiskAssessmentDocumentAnswer riskAssessmentDocumentAnswer)
        {
            await DeleteAsync(riskAssessmentDocumentAnswer);
        }

        public async Task DeleteDailyRiskAssessmentDocumentAnswerByDocumentAnswerId(Guid documentAnswerId)
        {
            // Does nothing when no stored answer has this DocumentAnswerId.
            var documentAnswer = await GetAsync(p => p.DocumentAnswerId == documentAnswerId);
            if (documentAnswer != null)
            {
                await DeleteAsync(documentAnswer);
            }
        }

        public async Task DeleteManyDailyRiskAssessmentDocumentAnswersByDailyRiskAssessmentId(int dailyRiskAssessmentId)
        {
            // Removes every answer of one assessment with a single predicate delete.
            // DeleteDailyRiskAssessmentInstanceById calls this when it removes the parent
            // assessment.
            await DeleteManyAsync(p => p.DailyRiskAssessmentId == dailyRiskAssessmentId);
        }

    }
}
