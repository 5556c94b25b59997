/*
 * Declares template question storage per form id: create from a list, delete, and read back the
 * questions of that form.
 */
using VelneTia.Mobile.Models;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace VelneTia.Mobile.Services
{
    public interface ISiteFormQuestionService
    {
        Task CreateQuestionsForForm(int formId, List<SiteFormQuestion> questions);
        Task DeleteQuestionsForForm(int formId);
        Task<List<SiteFormQuestion>> GetQuestionsForForm(int formId);
    }
}
