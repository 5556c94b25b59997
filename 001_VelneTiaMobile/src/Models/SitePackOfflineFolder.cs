namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A site pack folder kept so downloaded files can be browsed offline.
    /// </summary>
    public class SitePackOfflineFolder : Base
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public int ParentFolderId { get; set; }
        public string FolderName { get; set; }
    }
}
