/*
 * Maps one SQLite row. The two Ignore lists are not stored in this table, so on a loaded row they
 * stay null until code fills them from their own tables.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A daily risk assessment in progress; its answers and work activities are separate tables.
    /// </summary>
    public class DailyRiskAssessment : Base
    {
        public int ProjectId { get; set; }
        public int? SiteId { get; set; }
        public int? FirstAiderId { get; set; }
        public int? FireWardenId { get; set; }
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public bool Pending { get; set; }
        public DateTime? PendingCreated { get; set; }
        /// <summary>
        /// Non-nullable, so a row that never had it assigned holds DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime LastTried { get; set; }

        [Ignore]
        public List<DailyRiskAssessmentDocumentAnswer> DailyRiskAssessmentDocumentAnswers { get; set; }

        [Ignore]
        public List<DailyRiskAssessmentWorkActivity> DailyRiskAssessmentWorkActivities { get; set; }
    }
}
