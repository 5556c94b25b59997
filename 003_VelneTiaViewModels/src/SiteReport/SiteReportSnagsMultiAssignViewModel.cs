/*
 * Request to assign many snags, by id, to one assignee given by id and name.
 */
namespace VelneTia.ViewModels.SiteReport
{
    public class SiteReportSnagsMultiAssignViewModel
    {
        public int[] snagIds { get; set; }
        public string assignToId { get; set; }
        public string assignToName { get; set; }
    }
}
