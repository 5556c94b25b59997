namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A site pack file downloaded for offline viewing.
    /// </summary>
    public class SitePackOfflineFile : Base
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public int FolderId { get; set; }
        public string FileName { get; set; }
        public byte[] Document { get; set; }
    }
}
