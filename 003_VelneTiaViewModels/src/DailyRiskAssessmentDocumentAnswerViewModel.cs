/*
 * Holds one hazard question with its answer, a list of control measures and optional image bytes.
 */
using System.Collections.Generic;

namespace VelneTia.ViewModels
{
    public class DailyRiskAssessmentDocumentAnswerViewModel
    {
        public string HazardQuestion { get; set; }
        public string HazardAnswer { get; set; }
        public List<string> ControlMeasures { get; set; }
        public byte[] Image { get; set; }
    }
}
