/*
 * Stores the question list of a form in local storage. Create inserts the given list in one batch,
 * and delete and read select questions by FormId.
 */
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace VelneTia.Mobile.Services
{
    public class SiteFormQuestionService : ServiceBase<SiteFormQuestion>, ISiteFormQuestionService
    {
        public SiteFormQuestionService(ILocalStorage localStorage) : base(localStorage)
        {
        }

        public async Task CreateQuestionsForForm(int formId, List<SiteFormQuestion> questions)
        {
            // Questions are inserted as passed, so each must already carry its FormId for
            // GetQuestionsForForm to find it.
            await InsertAllAsync(questions);
        }

        public async Task DeleteQuestionsForForm(int formId)
        {
            await DeleteManyAsync(p => p.FormId == formId);
        }

        public async Task<List<SiteFormQuestion>> GetQuestionsForForm(int formId)
        {
            return await GetManyAsync(p => p.FormId == formId);
        }
    }
}
