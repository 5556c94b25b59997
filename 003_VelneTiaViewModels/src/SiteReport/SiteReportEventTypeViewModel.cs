/*
 * Named event type defined per project and referenced both by id and by navigation property.
 */
namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportEventTypeViewModel : BaseViewModel
    {
        public string EventType { get; set; }
        public int ProjectId { get; set; }
        public ProjectViewModel Project { get; set; }
    }
}
