/*
 * Keeps hazard rows grouped by activity id: saving replaces an activity's whole set, and reading
 * returns the set for one activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Helpers;
using Prism.Events;
using VelneTia.Mobile.Events;
using VelneTia.ViewModels;

namespace VelneTia.Mobile.Services
{
    public class HazardService : ServiceBase<Hazard>, IHazardService
    {
        public HazardService(ILocalStorage localStorage) : base(localStorage)
        {
        }

        public async Task AddHazardsByActivity(int activityId, List<Hazard> hazards)
        {
            // Existing hazards for the activity are deleted first, so the call replaces the set
            // rather than appending to it. The hazards passed in are inserted as given, and their
            // ActivityId is not set here.
            await DeleteManyAsync(p => p.ActivityId == activityId);
            await InsertAllAsync(hazards);
        }

        public async Task<List<Hazard>> GetHazardsByActivity(int activityId)
        {
            return (await GetAllAsync()).Where(p => p.ActivityId == activityId).ToList();
        }

        public async Task DeleteAll()
        {
            var hazards = await GetAllAsync();
            foreach (var hazard in hazards)
            {
                // Each hazard is deleted with a separate call.
                await DeleteAsync(hazard);
            }
        }
    }
}
