/*
 * One signature on a signable brief instance: signer names, a Cscs value, an optional employee
 * link, a CompletedBy flag and signature bytes.
 */
namespace VelneTia.ViewModels
{
    public class SignableBriefSignatureViewModel : BaseViewModel
    {
        public string Forename { get; set; }
        public string Surname { get; set; }
        public string Cscs { get; set; }
        public int SignableBriefInstanceId { get; set; }
        public int? EmployeeId { get; set; }
        public bool CompletedBy { get; set; }
        public byte[] FileBytes { get; set; }
    }
}
