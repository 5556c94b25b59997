/*
 * Keeps one activity line of a site report as a SQLite row, linked to the report by ReportId, with
 * a nullable SiteReportServerInstanceId beside it. The [Ignore] members are computed and not
 * stored. ActivityDetailId and DisplayName return ActivityId and Name unchanged, and the two
 * display strings put Unit into a label.
 */
using System;
using SQLite;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// An activity detail added to a site report, with the quantity done against it.
    /// </summary>
    public class SiteReportActivityInstance : Base
    {
        /// <summary>Server id of the activity detail.</summary>
        public int ActivityId { get; set; }
        public int ReportId { get; set; }
        public int? SiteReportServerInstanceId { get; set; }
        public int ProjectId { get; set; }
        public Guid OwnerId { get; set; }
        public Guid MobileReference { get; set; }
        public DateTime Date { get; set; }
        public DateTime DateAdded { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public decimal Planned { get; set; }
        public decimal Actual { get; set; }
        public string Reason { get; set; }
        public bool PendingUpdate { get; set; }
        public DateTime? PendingCreated { get; set; }
        public DateTime LastTried { get; set; }

        [Ignore]
        public int ActivityDetailId => ActivityId;

        [Ignore]
        public string DisplayName => Name;

        /// <summary>
        /// With Unit "m2" this reads "Planned (m2)". A null Unit gives "Planned ()", because
        /// interpolation writes null as empty; ActualDisplay below works the same way.
        /// </summary>
        [Ignore]
        public string PlannedDisplay => $"Planned ({Unit})";

        [Ignore]
        public string ActualDisplay => $"Actual ({Unit})";
    }
}
