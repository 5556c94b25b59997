/*
 * A SQLite row for one site report. The properties marked Ignore are not columns, so they are null
 * after a load until they are filled from their own tables, and setting them saves nothing.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A site report; its answers, close calls, notes, resources and snags are separate tables,
    /// gathered into the ignored lists when the report is sent.
    /// </summary>
    public class SiteReport : Base
    {
        public int? SiteReportServerId { get; set; }
        public Guid MobileReference { get; set; }
        public string Reference { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public int ProjectId { get; set; }
        public DateTime Date { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// The signature is stored as a blob in the report's own row, while answer and note photos
        /// sit in their own tables.
        /// </summary>
        public byte[] Signature { get; set; }
        public bool Complete { get; set; }
        public bool Published { get; set; }
        public bool Pending { get; set; }
        public DateTime? PendingCreated { get; set; }
        public DateTime LastTried { get; set; }

        [Ignore]
        public List<SiteReportAnswer> Answers { get; set; }

        [Ignore]
        public List<SiteReportCloseCall> CloseCalls { get; set; }

        [Ignore]
        public List<SiteReportNote> Notes { get; set; }

        [Ignore]
        public List<SiteReportResource> Resources { get; set; }

        [Ignore]
        public List<SiteReportSnag> Snags { get; set; }

        /// <summary>
        /// This list is also marked Ignore, so these ids are not stored with the report.
        /// </summary>
        [Ignore]
        public List<int> ActivityDetailIds { get; set; }
    }
}
