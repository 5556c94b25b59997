/*
 * Stored as a SQLite row linked to its report by ReportId. Id is a plain int, so an unset Id reads
 * 0, not null as it does on SiteReportCloseCall.
 */
using System;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A snag raised on a site report.
    /// </summary>
    public class SiteReportSnag : Base
    {
        public int Id { get; set; }
        public int ReportId { get; set; }
        public Guid MobileReference { get; set; }
        public string Reference { get; set; }
        public string SiteReportReference { get; set; }
        public string Location { get; set; }
        public DateTime Reported { get; set; }
        public string SnagDetail { get; set; }
        public string ToBeClosedOutBy { get; set; }
        /// <summary>
        /// Priority is three bools here, where OpenSnag holds one int from 0 to 2. Nothing in this
        /// class keeps exactly one of them set.
        /// </summary>
        public bool PriorityLow { get; set; }
        public bool PriorityMedium { get; set; }
        public bool PriorityHigh { get; set; }
        public byte[] ImageBytes { get; set; }
        public bool Pending { get; set; }
        public DateTime? PendingCreated { get; set; }
        public DateTime LastTried { get; set; }
    }
}
