using System;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// When one kind of data was last synced; Type holds the LastSyncType value as an integer.
    /// </summary>
    public class LastSync : Base
    {
        public int Type { get; set; }
        public DateTime Synced { get; set; }
    }
}
