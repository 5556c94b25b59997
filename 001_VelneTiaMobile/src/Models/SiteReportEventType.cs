namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A close call event type synced from the server.
    /// </summary>
    public class SiteReportEventType : Base
    {
        public int Id { get; set; }
        public string EventType { get; set; }
    }
}
