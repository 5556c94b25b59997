/*
 * Filter for close calls within one project. All other fields, including the date range, event id
 * and mobile reference, can be left null.
 */
using System;

namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportCloseCallsFilter
    {
        public string SearchTerm { get; set; }
        public int ProjectId { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? DateTo { get; set; }
        public string UserId { get; set; }
        public int? EventId { get; set; }
        public Guid? MobileReference { get; set; }
    }
}
