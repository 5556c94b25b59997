using System;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A control measure held against a document answer or against a work activity hazard.
    /// </summary>
    public class ControlMeasure : Base
    {
        public Guid? DailyRiskAssessmentDocumentAnswerId { get; set; }
        public int? DailyRiskAssessmentWorkActivityId { get; set; }
        public string HazardQuestion { get; set; }
        public string Value { get; set; }
    }
}
