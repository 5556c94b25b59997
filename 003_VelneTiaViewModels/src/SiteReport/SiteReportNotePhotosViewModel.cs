/*
 * Photo bytes with a reference, linked by id to both its note and its report instance.
 */
namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportNotePhotosViewModel : BaseViewModel
    {
        public byte[] Photo { get; set; }
        public string Reference { get; set; }
        public int SiteReportInstanceId { get; set; }
        public int SiteReportNoteId { get; set; }
    }
}
