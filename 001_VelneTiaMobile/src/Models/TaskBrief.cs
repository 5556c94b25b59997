using System;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A task brief being signed on site; kept pending until it reaches the server.
    /// </summary>
    public class TaskBrief : Base
    {
        public int Id { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool Pending { get; set; }
        public DateTime? PendingCreated { get; set; }
        public DateTime LastTried { get; set; }
    }
}
