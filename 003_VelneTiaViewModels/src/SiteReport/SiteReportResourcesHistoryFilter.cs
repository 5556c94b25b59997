/*
 * Filter for the history entries of one resource, optionally narrowed by search term, date and
 * user.
 */
using System;

namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportResourcesHistoryFilter
    {
        public string SearchTerm { get; set; }
        public int ResourceId { get; set; }
        public DateTime? Date { get; set; }
        public Guid? UserId { get; set; }
    }
}
