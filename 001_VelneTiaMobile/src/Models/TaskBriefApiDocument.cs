namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A task brief document downloaded for offline viewing.
    /// </summary>
    public class TaskBriefApiDocument : Base
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public string Name { get; set; }
        public byte[] Document { get; set; }
    }
}
