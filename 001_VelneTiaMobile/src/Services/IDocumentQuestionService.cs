/*
 * Declares read-only queries for document questions: all of them, one category's by id or by name,
 * and the category list. GetApplicableHazards returns category view models, not question ones.
 */
using VelneTia.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface IDocumentQuestionService
    {
        Task<List<DocumentQuestionCategoryViewModel>> GetDocumentQuestionCategories();
        Task<List<DocumentQuestionViewModel>> GetDocumentQuestions();
        Task<List<DocumentQuestionViewModel>> GetDocumentQuestionsForCategory(int categoryId);
        Task<List<DocumentQuestionViewModel>> GetDocumentQuestionsByCategoryName(string category);
        Task<List<DocumentQuestionCategoryViewModel>> GetApplicableHazards();
    }
}
