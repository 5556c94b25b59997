/*
 * Keeps control measures in local storage through ServiceBase and groups them in two ways: by a
 * daily risk assessment document answer id, or by a work activity id together with a hazard
 * question. Reads load every stored measure and filter the list in memory. Writes replace one
 * group by deleting its members and then inserting the given list.
 */
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Events;

namespace VelneTia.Mobile.Services
{
	public class ControlMeasureService : ServiceBase<ControlMeasure>, IControlMeasureService
	{
		IApiService _apiService { get; }
		IEventAggregator _eventAggregator { get; }

		public ControlMeasureService(IApiService apiService, IEventAggregator eventAggregator, ILocalStorage localStorage) : base(localStorage)
		{
			_apiService = apiService;
			_eventAggregator = eventAggregator;
		}

		public async Task<List<ControlMeasure>> GetControlMeasuresByDailyRiskAssessmentDocumentAnswer(Guid dailyRiskAssessmentDocumentAnswerId)
		{				
			return (await GetAllAsync()).Where(p => p.DailyRiskAssessmentDocumentAnswerId == dailyRiskAssessmentDocumentAnswerId).ToList();
		}

		public async Task<List<ControlMeasure>> GetControlMeasuresByDailyRiskAssessmentWorkActivityAndHazard(int dailyRiskAssessmentWorkActivityId, string hazardQuestion)
		{			
			// The hazard question is compared with ordinal, case-sensitive string equality, so
			// questions that differ only in case or spacing form separate groups.
			return (await GetAllAsync()).Where(p => p.DailyRiskAssessmentWorkActivityId == dailyRiskAssessmentWorkActivityId && p.HazardQuestion == hazardQuestion).ToList();
		}

		public async Task AddControlMeasuresByDailyRiskAssessmentDocumentAnswer(Guid documentAnswerId, List<ControlMeasure> controlMeasures)
		{
			// The delete runs first so the newly inserted measures are not removed by the same
			// predicate. Inserted items are not checked against documentAnswerId, so any with
			// another id will not be found under this key later.
			await DeleteManyAsync(p => p.DailyRiskAssessmentDocumentAnswerId == documentAnswerId);

			await InsertAllAsync(controlMeasures);
		}

		public async Task AddControlMeasuresByDailyRiskAssessmentWorkActivity(int workActivityId, string hazardQuestion, List<ControlMeasure> controlMeasures)
		{
			await DeleteManyAsync(p => p.DailyRiskAssessmentWorkActivityId == workActivityId && p.HazardQuestion == hazardQuestion);

			await InsertAllAsync(controlMeasures);
		}

		/// <summary>
		/// Loads every measure and deletes them one at a time, waiting for each delete to finish
		/// before starting the next.
		/// </summary>
		public async Task DeleteAll()
		{
			var all = await GetAllAsync();

			foreach (var item in all)
			{
				await DeleteAsync(item);
			}
		}
	}
}
