using System.Collections.Generic;
using SQLite;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A note on a site report; its photos are in SiteReportNotePhoto.
    /// </summary>
    public class SiteReportNote : Base
    {
        public int ReportId { get; set; }
        public string Reference { get; set; }
        public string Title { get; set; }
        public string Notes { get; set; }

        [Ignore]
        public List<SiteReportNotePhoto> Photos { get; set; }
    }
}
