using System;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// Today's activity details for the user and project, mirrored from the server.
    /// </summary>
    public class SiteReportActivityDetail : Base
    {
        public int ActivityId { get; set; }
        public int ProjectId { get; set; }
        public Guid OwnerId { get; set; }
        public DateTime Date { get; set; }
        public string ActivityName { get; set; }
        public string ActivityDescription { get; set; }
        public string Unit { get; set; }
        public decimal Total { get; set; }
        public decimal Actual { get; set; }
    }
}
