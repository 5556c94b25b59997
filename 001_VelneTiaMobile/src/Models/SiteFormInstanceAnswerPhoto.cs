namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A photo attached to a form answer.
    /// </summary>
    public class SiteFormInstanceAnswerPhoto : Base
    {
        public int InstanceAnswerId { get; set; }
        public string Path { get; set; }
        public string AlbumPath { get; set; }
        public byte[] Bytes { get; set; }
    }
}
