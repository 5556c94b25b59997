/*
 * Declares reading, updating and bulk deleting the work activities of a daily risk assessment,
 * found by the assessment's id or by one activity's id. With no add member, Update is the only
 * single-row write.
 */
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface IDailyRiskAssessmentWorkActivityService
    {
        Task UpdateDailyRiskAssessmentWorkActivity(DailyRiskAssessmentWorkActivity dailyRiskAssessmentWorkActivity);
        Task<List<DailyRiskAssessmentWorkActivity>> GetDailyRiskAssessmentWorkActivitiesByDailyRiskAssessmentId(int dailyRiskAssessmentId);
        Task<DailyRiskAssessmentWorkActivity> GetDailyRiskAssessmentWorkActivity(int workActivityId);
        Task DeleteManyDailyRiskAssessmentWorkActivitiesByDailyRiskAssessmentId(int dailyRiskAssessmentId);
    }
}
