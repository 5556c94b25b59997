/*
 * Defines a stored signature, linked to its assessment instance by id and by navigation property,
 * and a creation payload that adds a CompletedBy flag and the signature image bytes.
 */
namespace VelneTia.ViewModels
{
    public class DailyRiskAssessmentSignatureViewModel : BaseViewModel
    {
        public string Forename { get; set; }
        public string Surname { get; set; }
        public int DailyRiskAssessmentInstanceId { get; set; }
        public DailyRiskAssessmentInstanceViewModel DailyRiskAssessmentInstance { get; set; }
        public int? EmployeeId { get; set; }  
    }

    public class NewDailyRiskAssessmentSignatureViewModel
    {
        public string Forename { get; set; }
        public string Surname { get; set; }
        public int? EmployeeId { get; set; }
        /// <summary>
        /// A plain flag, so nothing here stops more than one signature from setting it.
        /// </summary>
        public bool CompletedBy { get; set; }

        public byte[] FileBytes { get; set; }
    }
}
