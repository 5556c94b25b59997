namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A photo attached to a site report note.
    /// </summary>
    public class SiteReportNotePhoto : Base
    {
        public int NoteId { get; set; }
        public string Path { get; set; }
        public string AlbumPath { get; set; }
        public byte[] ImageBytes { get; set; }
    }
}
