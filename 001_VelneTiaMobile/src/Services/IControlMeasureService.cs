/*
 * Declares control measure storage reached two ways: by a document answer's Guid, or by a work
 * activity id together with the hazard question text. Each way has one add and one get, and
 * DeleteAll takes no key.
 */
using VelneTia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface IControlMeasureService
    {
        Task<List<ControlMeasure>> GetControlMeasuresByDailyRiskAssessmentDocumentAnswer(Guid dailyRiskAssessmentDocumentAnswerId);
        Task<List<ControlMeasure>> GetControlMeasuresByDailyRiskAssessmentWorkActivityAndHazard(int dailyRiskAssessmentWorkActivityId, string hazardQuestion);
        Task AddControlMeasuresByDailyRiskAssessmentDocumentAnswer(Guid documentAnswerId, List<ControlMeasure> controlMeasures);
        Task AddControlMeasuresByDailyRiskAssessmentWorkActivity(int workActivityId, string hazardQuestion, List<ControlMeasure> controlMeasures);
        Task DeleteAll();
    }
}
