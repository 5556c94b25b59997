/*
 * A close call reported on a project. It holds the location, the event type, text on the events,
 * consequences and actions, an optional image, and the report instance it may belong to.
 */
using System;

namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportCloseCallsViewModel : BaseViewModel
    {
        public int ProjectId { get; set; }
        public string SiteReportReference { get; set; }
        public string Reference { get; set; }
        public string Location { get; set; }
        public int EventTypeId { get; set; }
        public SiteReportEventTypeViewModel EventType { get; set; }
        public string DescriptionOfEvents { get; set; }
        public int LightingCondition { get; set; }
        public string PossibleConsequences { get; set; }
        public string ImmediateAction { get; set; }
        public string SuggestionToPrevent { get; set; }
        /// <summary>
        /// Nullable, so a close call can exist without a report instance. MobileReference, by
        /// contrast, is a non-nullable Guid and always has a value.
        /// </summary>
        public int? SiteReportInstanceId { get; set; }
        public Guid MobileReference { get; set; }
        public byte[] Image { get; set; } 
        public bool DeleteImage { get; set; }
    }
}
