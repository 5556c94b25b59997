using System;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// One pending item shown on the sync page.
    /// </summary>
    public class SyncItem
    {
        public string Name { get; set; }
        public DateTime? Created { get; set; }
        public DateTime LastTried { get; set; }
    }
}
