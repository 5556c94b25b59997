/*
 * Declares the daily risk assessment lifecycle: add and update; read one by id, or lists of open
 * or pending ones; delete by object or by id; and send, either one assessment by id or the pending
 * ones in a single call.
 */
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface IDailyRiskAssessmentInstanceService
    {
        Task UpdateDailyRiskAssessmentInstance(DailyRiskAssessment dailyRiskAssessmentInstance);
        Task AddDailyRiskAssessmentInstance(DailyRiskAssessment dailyRiskAssessmentInstance);
        Task DeleteDailyRiskAssessmentInstance(DailyRiskAssessment dailyRiskAssessmentInstance);
        Task<List<DailyRiskAssessment>> GetOpenDailyRiskAssessments();
        Task<DailyRiskAssessment> GetDailyRiskAssessmentById(int id);
        Task SendDailyRiskAssessment(int id);
        Task DeleteDailyRiskAssessmentInstanceById(int dailyRiskAssessmentId);
        Task<List<DailyRiskAssessment>> GetPendingDailyRiskAssessments();
        Task SendPendingDailyRiskAssessments();
    }
}
