using System;
using System.Collections.Generic;
using SQLite;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// An answered hazard question of a daily risk assessment.
    /// </summary>
    public class DailyRiskAssessmentDocumentAnswer : Base
    {
        public Guid DocumentAnswerId { get; set; }
        public int DailyRiskAssessmentId { get; set; }
        public string Key { get; set; }
        public string HazardQuestion { get; set; }
        public string HazardAnswer { get; set; }

        [Ignore]
        public List<string> ControlMeasures { get; set; }
    }
}
