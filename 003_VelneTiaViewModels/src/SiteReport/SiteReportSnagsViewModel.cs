using System;

namespace VelneTia.ViewModels.SiteReport
{
    /// <summary>
    /// A snag raised on a site report for an action owner, and its close-out once done.
    /// Priority is 0 Low, 1 Medium, 2 High, -1 none.
    /// </summary>
    public class SiteReportSnagsViewModel : BaseViewModel
    {
        public int ProjectId { get; set; }
        public Guid MobileReference { get; set; }
        public string SiteReportReference { get; set; }
        public string Reference { get; set; }
        public string Location { get; set; }
        public DateTime DateTaken { get; set; }
        public string Detail { get; set; }
        public string ToBeClosedOutBy { get; set; }
        public int Priority { get; set; }
        public byte[] Image { get; set; }
        public string Notes { get; set; }
        public Guid? ActionOwnerId { get; set; }
        public int? SiteReportInstanceId { get; set; }
        public DateTime? CloseDate { get; set; }
        public string ClosedOutBy { get; set; }
        public Guid? ClosedOutById { get; set; }
        public string CloseDetail { get; set; }
        public byte[] ClosePhotoReference { get; set; }
        public byte[] CloseSignatureReference { get; set; }
    }
}
