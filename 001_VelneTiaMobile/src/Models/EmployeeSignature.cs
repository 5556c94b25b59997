using SQLite;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A signature captured for a task brief or a daily risk assessment.
    /// </summary>
    public class EmployeeSignature : Base
    {
        public int SignableBriefId { get; set; }
        public int DailyRiskAssessmentId { get; set; }
        public int? EmployeeId { get; set; }
        public bool CompletedBy { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string Cscs { get; set; }
        public byte[] Signature { get; set; }

        [Ignore]
        public string FullName => $"{FirstName} {Surname}";
    }
}
