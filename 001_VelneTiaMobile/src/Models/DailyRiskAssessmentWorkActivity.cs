using System.Collections.Generic;
using SQLite;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A work activity chosen for a daily risk assessment.
    /// </summary>
    public class DailyRiskAssessmentWorkActivity : Base
    {
        public int WorkActivityId { get; set; }
        public int DailyRiskAssessmentId { get; set; }
        public string Name { get; set; }

        [Ignore]
        public List<KeyValuePair<string, List<string>>> HazardControlMeasures { get; set; }
    }
}
