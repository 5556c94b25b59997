/*
 * Declares three parameterless calls over SiteReportQuestion records: delete, read as a list, and
 * sync.
 */
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISiteReportQuestionService
    {
        Task DeleteSiteReportQuestions();
        Task<List<SiteReportQuestion>> GetSiteReportQuestions();
        Task SyncSiteReportQuestions();
    }
}
