/*
 * Declares reads of work activities by site id as WorkActivityViewModel lists. It also covers
 * storage of DailyRiskAssessmentWorkActivity records: update one, list those for a daily risk
 * assessment id, and delete all of them for that id.
 */
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface IWorkActivityService
    {
        Task<List<WorkActivityViewModel>> GetWorkActivitiesBySite(int siteId);
        Task UpdateDailyRiskAssessmentWorkActivity(DailyRiskAssessmentWorkActivity dailyRiskAssessmentWorkActivity);
        Task<List<DailyRiskAssessmentWorkActivity>> GetDailyRiskAssessmentWorkActivitiesByDailyRiskAssessmentId(int id);
        Task DeleteAllDailyRiskAssessmentWorkActivityByDailyAssessmentId(int id);
    }
}
