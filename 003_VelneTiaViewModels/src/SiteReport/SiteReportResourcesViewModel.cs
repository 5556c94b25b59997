/*
 * Defines a resource line in a site report, which records planned and actual integer counts with a
 * reason, and the filter used to list the resource lines of one project.
 */
using System;

namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportResourcesViewModel : BaseViewModel
    {
        public int ProjectId { get; set; }
        public string SiteReportReference { get; set; }
        public string Reference { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Planned and Actual are independent integers. For example, planned 5 and actual 3 are
        /// stored as given, and no difference between them is computed here.
        /// </summary>
        public int Planned { get; set; }
        public int Actual { get; set; }
        public string Reason { get; set; }
        public int? SiteReportInstanceId { get; set; }
        public Guid MobileReference { get; set; }
    }

    public class SiteReportResourcesFilter
    {
        public string SearchTerm { get; set; }
        public int ProjectId { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? DateTo { get; set; }
        public string UserId { get; set; }
        public int? InstanceId { get; set; }
        public Guid? MobileReference { get; set; }
    }
}
