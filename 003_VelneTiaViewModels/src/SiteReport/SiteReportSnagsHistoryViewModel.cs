/*
 * History entry tied to one snag by its id.
 */
namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportSnagsHistoryViewModel : BaseHistoryViewModel
    {
        public int SnagId { get; set; }
    }
}
