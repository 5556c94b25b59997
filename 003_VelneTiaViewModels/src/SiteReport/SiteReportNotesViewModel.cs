/*
 * A titled note in a site report instance, with a reference, the note text and a list of attached
 * photos.
 */
using System.Collections.Generic;

namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportNotesViewModel : BaseViewModel
    {
        public string Reference { get; set; }
        public string Title { get; set; }
        public string Notes { get; set; }
        public int SiteReportInstanceId { get; set; }

        public List<SiteReportNotePhotosViewModel> Photos { get; set; }
    }
}
