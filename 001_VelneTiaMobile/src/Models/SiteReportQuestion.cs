namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A site report question synced from the server.
    /// </summary>
    public class SiteReportQuestion : Base
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public int Type { get; set; }
        public string Text { get; set; }
    }
}
