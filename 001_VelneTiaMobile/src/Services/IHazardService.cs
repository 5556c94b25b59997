/*
 * Declares adding a list of hazards for one activity id, reading them back by that id, and a
 * DeleteAll that takes no key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;

namespace VelneTia.Mobile.Services
{
    public interface IHazardService
    {
        Task AddHazardsByActivity(int activityId, List<Hazard> hazards);
        Task<List<Hazard>> GetHazardsByActivity(int activityId);
        Task DeleteAll();
    }
}
