/*
 * Stored as a SQLite row linked to its report by ReportId, with a nullable Id beside the Guid
 * MobileReference.
 */
using System;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A planned against actual resource line of a site report.
    /// </summary>
    public class SiteReportResource : Base
    {
        public int? Id { get; set; }
        public int ReportId { get; set; }
        public Guid MobileReference { get; set; }
        public string Reference { get; set; }
        public string SiteReportReference { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Whole numbers here, unlike the decimal Planned and Actual of SiteReportActivityInstance,
        /// so a fraction cannot be held.
        /// </summary>
        public int Planned { get; set; }
        public int Actual { get; set; }
        public string Reason { get; set; }
        public bool Pending { get; set; }
        public DateTime? PendingCreated { get; set; }
        public DateTime LastTried { get; set; }
    }
}
