/*
 * History entry tied to one close call by its id.
 */
namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportCloseCallsHistoryViewModel : BaseHistoryViewModel
    {
        public int CloseCallId { get; set; }
    }
}
