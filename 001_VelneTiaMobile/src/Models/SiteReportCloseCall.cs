/*
 * Keeps a close call raised on a site report as a SQLite row, linked to the report by ReportId. It
 * carries a Guid MobileReference beside a nullable Id, so the row can exist with no Id. The image
 * is held both as file paths and as bytes.
 */
using System;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A close call recorded on a site report.
    /// </summary>
    public class SiteReportCloseCall : Base
    {
        public int? Id { get; set; }
        public int ReportId { get; set; }
        public Guid MobileReference { get; set; }
        public string Reference { get; set; }
        public string SiteReportReference { get; set; }
        public int EventTypeId { get; set; }
        public string Location { get; set; }
        public string DescriptionOfEvents { get; set; }
        public string ImmediateAction { get; set; }
        public string PossibleConsequences { get; set; }
        public string PreventReoccuranceSuggestions { get; set; }
        /// <summary>
        /// Three separate flags, and nothing in this class stops none or several of them being set.
        /// </summary>
        public bool LightingConditionDaylight { get; set; }
        public bool LightingConditionNight { get; set; }
        public bool LightingConditionArtificial { get; set; }
        public string ImagePath { get; set; }
        public string AlbumPath { get; set; }
        public byte[] ImageBytes { get; set; }
        public bool Pending { get; set; }
        public DateTime? PendingCreated { get; set; }
        public DateTime LastTried { get; set; }
    }
}
