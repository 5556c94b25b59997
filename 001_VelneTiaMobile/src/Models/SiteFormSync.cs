namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// The id of a changed form queued for download from the server.
    /// </summary>
    public class SiteFormSync : Base
    {
        public int Id { get; set; }
    }
}
