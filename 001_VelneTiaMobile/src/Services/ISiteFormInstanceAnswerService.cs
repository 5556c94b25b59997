/*
 * Declares reading and deleting the answers of a form instance by its id, and writing one answer
 * at a time through separate Create and Update members.
 */
using VelneTia.Mobile.Models;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace VelneTia.Mobile.Services
{
    public interface ISiteFormInstanceAnswerService
    {
        Task<List<SiteFormInstanceAnswer>> GetSiteFormInstanceAnswers(int siteFormInstanceId);
        Task DeleteSiteFormInstanceAnswers(int siteFormInstanceId);
        Task UpdateSiteFormInstanceAnswer(SiteFormInstanceAnswer answer);
        Task CreateSiteFormInstanceAnswer(SiteFormInstanceAnswer answer);
    }
}
