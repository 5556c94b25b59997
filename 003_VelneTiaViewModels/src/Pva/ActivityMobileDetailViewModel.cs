using System;

namespace VelneTia.ViewModels.Pva
{
    /// <summary>
    /// One day of an activity's planned against actual progress, as the mobile app reads it.
    /// </summary>
    public class ActivityMobileDetailViewModel
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public int ProjectId { get; set; }
        public decimal Total { get; set; }
        public string Unit { get; set; }
        public decimal Actual { get; set; }
        public Guid OwnerId { get; set; }
        public string ActivityName { get; set; }
        public string ActivityDescription { get; set; }
    }

    /// <summary>
    /// The actual progress of one day sent back from a site report, with the reason for it.
    /// </summary>
    public class UpdateActivityMobileDetailViewModel : ActivityMobileDetailViewModel
    {
        public int ActivityId { get; set; }
        public int? SiteReportInstanceId { get; set; }
        public string Reason { get; set; }
    }

    public class ShiftCalendarViewModel : BaseViewModel
    {
    }

    public class ActivityDetailViewModel : BaseViewModel
    {
    }
}
