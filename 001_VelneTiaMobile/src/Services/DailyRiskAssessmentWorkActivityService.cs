/*
 * Stores a daily risk assessment's work activities locally through the base class and fills each
 * activity it reads with its hazards and their control measures. Reads go through
 * MapControlMeasures. It asks the hazard service for an activity's hazards, then asks the
 * control-measure service for each hazard, keyed by work activity id and hazard question text. The
 * bulk delete reads the activities first, then removes the rows and empties the hazards and
 * control measures stored for them. A site's list of work activities comes from the API instead,
 * and any failure there is published as an ExceptionEvent.
 */
using Prism.Events;
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class DailyRiskAssessmentWorkActivityService : ServiceBase<DailyRiskAssessmentWorkActivity>, IDailyRiskAssessmentWorkActivityService, IWorkActivityService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }
        private IControlMeasureService _controlMeasureService { get; }
        private IHazardService _hazardService { get; }

        public DailyRiskAssessmentWorkActivityService(IApiService apiService,
            IEventAggregator eventAggregator,
            ILocalStorage localStorage,
            IControlMeasureService controlMeasureService,
            IHazardService hazardService) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _controlMeasureService = controlMeasureService;
            _hazardService = hazardService;
        }

        /// <summary>
        /// A LocalId of 0 marks a row that was never stored, so it is inserted; any other value
        /// updates the stored row, so this one call serves both create and save.
        /// </summary>
        public async Task UpdateDailyRiskAssessmentWorkActivity(DailyRiskAssessmentWorkActivity dailyRiskAssessmentWorkActivity)
        {
            if (dailyRiskAssessmentWorkActivity.LocalId == 0)
            {
                await InsertAsync(dailyRiskAssessmentWorkActivity);
            }
            else
            {
                await UpdateAsync(dailyRiskAssessmentWorkActivity);
            }
        }

        public async Task<List<DailyRiskAssessmentWorkActivity>> GetDailyRiskAssessmentWorkActivitiesByDailyRiskAssessmentId(int dailyRiskAssessmentId)
        {
            // Every stored row is loaded and filtered here in memory. An empty store and an
            // assessment with no rows both end in an empty list, never null.
            List<DailyRiskAssessmentWorkActivity> dailyRiskAssessmentWorkActivities = await GetAllAsync();

            if (dailyRiskAssessmentWorkActivities != null && dailyRiskAssessmentWorkActivities.Any()) 
            {
                dailyRiskAssessmentWorkActivities = await MapControlMeasures(dailyRiskAssessmentWorkActivities.Where(p => p.DailyRiskAssessmentId == dailyRiskAssessmentId).ToList());
                return dailyRiskAssessmentWorkActivities;
            }

            return new List<DailyRiskAssessmentWorkActivity>();
        }

        public async Task<DailyRiskAssessmentWorkActivity> GetDailyRiskAssessmentWorkActivity(int workActivityId)
        {
            // The match is on WorkActivityId alone, so the assessment the row belongs to plays no
            // part. When nothing matches, a new empty instance is returned rather than null.
            DailyRiskAssessmentWorkActivity dailyRiskAssessmentWorkActivity = await GetAsync(p => p.WorkActivityId == workActivityId);

            if (dailyRiskAssessmentWorkActivity != null)
            {
                return (await MapControlMeasures(new List<DailyRiskAssessmentWorkActivity> { dailyRiskAssessmentWorkActivity })).FirstOrDefault();
            }

            return new DailyRiskAssessmentWorkActivity();

        }

        /// <summary>
        /// Fills HazardControlMeasures on the given objects in place and returns the same list. The
        /// property is reset first, so mapping an object twice does not duplicate pairs. Lookups
        /// run one after another: two activities with three hazards each cost two hazard reads and
        /// six control-measure reads.
        /// </summary>
        private async Task<List<DailyRiskAssessmentWorkActivity>> MapControlMeasures(List<DailyRiskAssessmentWorkActivity> dailyRiskAssessmentWorkActivities)
        {
            foreach (var dailyRiskAssessmentWorkActivity in dailyRiskAssessmentWorkActivities)
            {
                dailyRiskAssessmentWorkActivity.HazardControlMeasures = new List<KeyValuePair<string, List<string>>>();

                var hazards = await _hazardService.GetHazardsByActivity(dailyRiskAssessmentWorkActivity.WorkActivityId);
                
                if (hazards != null)
                {
                    foreach (var hazard in hazards)
                    {
                        var controlMeasures = await _controlMeasureService.GetControlMeasuresByDailyRiskAssessmentWorkActivityAndHazard(dailyRiskAssessmentWorkActivity.WorkActivityId, hazard.HazardQuestion);

                        // A hazard with no control measures still gets a pair, with an empty list,
                        // so every hazard of the activity appears in the result.
                        if (controlMeasures == null || !controlMeasures.Any())
                        {
                            dailyRiskAssessmentWorkActivity.HazardControlMeasures.Add(new KeyValuePair<string, List<string>>(hazard.HazardQuestion, new List<string>()));
                        }
                        else
                        {
                            // Only the Value of each control measure is kept, in the order the
                            // service returned them.
                            dailyRiskAssessmentWorkActivity.HazardControlMeasures.Add(new KeyValuePair<string, List<string>>(hazard.HazardQuestion, new List<string>(controlMeasures.Select(p => p.Value))));
                        }
                               
                    }
                }
            }

            return dailyRiskAssessmentWorkActivities;
        }

        /// <summary>
        /// The work activities of a site, read from the API; empty when the read fails.
        /// </summary>
        public async Task<List<WorkActivityViewModel>> GetWorkActivitiesBySite(int siteId)
        {
            try
            {
                return await _apiService.Get<List<WorkActivityViewModel>>($"WorkActivity/Site/{siteId}") ?? new List<WorkActivityViewModel>();
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return new List<WorkActivityViewModel>();
            }
        }

        /// <summary>
        /// Removes the rows only. Unlike the method below, it leaves in place the hazards and
        /// control measures stored under those work activity ids.
        /// </summary>
        public Task DeleteAllDailyRiskAssessmentWorkActivityByDailyAssessmentId(int dailyRiskAssessmentId)
            => DeleteManyAsync(p => p.DailyRiskAssessmentId == dailyRiskAssessmentId);

        public async Task DeleteManyDailyRiskAssessmentWorkActivitiesByDailyRiskAssessmentId(int dailyRiskAssessmentId)
        {
            // Only this assessment's activities are removed, with the hazards and control measures
            // of those activities; each is replaced by an empty set.
            var dailyRiskAssessmentWorkActivities = await GetDailyRiskAssessmentWorkActivitiesByDailyRiskAssessmentId(dailyRiskAssessmentId);
            // The read above must come first, because it supplies the work activity ids and hazard
            // questions; once the rows are deleted it would find nothing to clear.
            await DeleteManyAsync(p => p.DailyRiskAssessmentId == dailyRiskAssessmentId);
            foreach (var dailyRiskAssessmentWorkActivity in dailyRiskAssessmentWorkActivities)
            {
                foreach (var hazard in dailyRiskAssessmentWorkActivity.HazardControlMeasures)
                {
                    // Control measures are cleared for each hazard question taken from the mapped
                    // pairs, before the activity's hazards are themselves emptied below.
                    await _controlMeasureService.AddControlMeasuresByDailyRiskAssessmentWorkActivity(dailyRiskAssessmentWorkActivity.WorkActivityId, hazard.Key, new List<ControlMeasure>());
                }
                await _hazardService.AddHazardsByActivity(dailyRiskAssessmentWorkActivity.WorkActivityId, new List<Hazard>());
            }
        }
    }

}
