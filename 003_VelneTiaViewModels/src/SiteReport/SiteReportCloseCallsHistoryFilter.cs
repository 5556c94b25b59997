/*
 * Filter for the history entries of one close call, optionally narrowed by search term, date and
 * user.
 */
using System;

namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportCloseCallsHistoryFilter
    {
        public string SearchTerm { get; set; }
        public int CloseCallId { get; set; }
        public DateTime? Date { get; set; }
        public Guid? UserId { get; set; }
    }
}
