/*
 * Defines two shapes for a daily risk assessment. The stored instance inherits the file fields and
 * can carry file bytes. The creation payload nests signatures, grouped answers and work
 * activities.
 */
using System;
using System.Collections.Generic;

namespace VelneTia.ViewModels
{
    public class DailyRiskAssessmentInstanceViewModel : BaseFileViewModel
    {
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        /// <summary>
        /// Stored as its own value; nothing in this class derives it from StartDateTime and
        /// EndDateTime.
        /// </summary>
        public TimeSpan? Duration { get; set; }
        public int SiteId { get; set; }
        public int ProjectId { get; set; }
        public int? FireWardenId { get; set; }
        public int? FirstAiderId { get; set; }
        public byte[] FileBytes { get; set; }
    }

    public class NewDailyRiskAssessmentInstanceViewModel
    {
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public int ProjectId { get; set; }
        public int SiteId { get; set; }
        public int? FireWardenId { get; set; }
        public int? FirstAiderId { get; set; }
        public ICollection<NewDailyRiskAssessmentSignatureViewModel> DailyRiskAssessmentSignatures { get; set; }
        /// <summary>
        /// Each pair maps a string key to the answers filed under it. Because this is a collection
        /// of pairs and not a dictionary, duplicate keys are allowed.
        /// </summary>
        public ICollection<KeyValuePair<string, ICollection<DailyRiskAssessmentDocumentAnswerViewModel>>> DailyRiskAssessmentDocumentAnswers { get; set; }
        public ICollection<DailyRiskAssessmentWorkActivityViewModel> DailyRiskAssessmentWorkActivities { get; set; }
    }
}
