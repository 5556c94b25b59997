/*
 * History entry for resources; it adds nothing to BaseHistoryViewModel.
 */
namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportResourcesHistoryViewModel : BaseHistoryViewModel
    {
    }
}
