/*
 * Declares reading SiteReportActivityDetail records for a DateTime, deleting the records of one
 * activity id, and a parameterless sync call that returns no data.
 */
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace VelneTia.Mobile.Services
{
    public interface ISiteReportActivityDetailService
    {
        Task<List<SiteReportActivityDetail>> GetSiteReportDetailsForDate(DateTime date);
        Task DeleteSiteReportActivityDetailsForActivity(int activityId);
        Task SyncSiteReportActivityDetails();
    }
}
