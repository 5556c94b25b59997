/*
 * Declares reads, updates and deletes of risk assessment document answers, with no add member. One
 * answer is read by an int id but can also be deleted by a Guid document answer id, so callers may
 * need both keys. Bulk reads and deletes go by the assessment's int id.
 */
using VelneTia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface IDailyRiskAssessmentDocumentAnswerService
    {
        Task UpdateDailyRiskAssessmentDocumentAnswer(DailyRiskAssessmentDocumentAnswer riskAssessmentDocumentAnswer);
        Task<List<DailyRiskAssessmentDocumentAnswer>> GetDailyRiskAssessmentDocumentAnswersByDailyRiskAssessmentId(int dailyRiskAssessmentId);
        Task<DailyRiskAssessmentDocumentAnswer> GetDailyRiskAssessmentDocumentAnswer(int dailyRiskAssessmentDocumentAnswerId);
        Task DeleteDailyRiskAssessmentDocumentAnswer(DailyRiskAssessmentDocumentAnswer riskAssessmentDocumentAnswer);
        Task DeleteDailyRiskAssessmentDocumentAnswerByDocumentAnswerId(Guid documentAnswerId);
        Task DeleteManyDailyRiskAssessmentDocumentAnswersByDailyRiskAssessmentId(int dailyRiskAssessmentId);
    }
}
