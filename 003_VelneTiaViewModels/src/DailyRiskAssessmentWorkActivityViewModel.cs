/*
 * Pairs a work activity name with hazards, each mapped to its own list of control strings.
 */
using System.Collections.Generic;

namespace VelneTia.ViewModels
{
    public class DailyRiskAssessmentWorkActivityViewModel
    {
        public string WorkActivity { get; set; }
        public IEnumerable<KeyValuePair<string, IEnumerable<string>>> HarzardsIncControls { get; set; }
    }
}
