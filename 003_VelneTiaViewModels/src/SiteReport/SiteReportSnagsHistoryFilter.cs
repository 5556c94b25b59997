/*
 * Filter for the history entries of one snag, optionally narrowed by search term, date and user.
 */
using System;

namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportSnagsHistoryFilter
    {
        public string SearchTerm { get; set; }
        public int SnagId { get; set; }
        public DateTime? Date { get; set; }
        public Guid? UserId { get; set; }
    }
}
