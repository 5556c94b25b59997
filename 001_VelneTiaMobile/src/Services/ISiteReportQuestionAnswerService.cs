/*
 * Declares reading SiteReportAnswer records for a report id and saving a list of them. The save in
 * ISiteReportService takes SiteReportQuestionAnswerViewModel items instead.
 */
using VelneTia.Mobile.Models;
using VelneTia.Mobile.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISiteReportQuestionAnswerService
    {
        Task<List<SiteReportAnswer>> GetSiteReportQuestionAnswers(int reportId);
        Task SaveSiteReportQuestionAnswers(List<SiteReportAnswer> questionAnswers);
    }
}
