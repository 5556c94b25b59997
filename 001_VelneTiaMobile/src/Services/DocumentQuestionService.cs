/*
 * Reads document question categories and document questions from the API, with no local storage.
 * Each API method passes the reply through as it comes. Only a thrown exception becomes an empty
 * list, after it is published as an ExceptionEvent. GetDocumentQuestionsByCategoryName chains two
 * of them: it loads all categories, picks one by name and then fetches that category's questions.
 */
using Prism.Events;
using VelneTia.Mobile.Events;
using VelneTia.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class DocumentQuestionService : IDocumentQuestionService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }

        public DocumentQuestionService(IApiService apiService, IEventAggregator eventAggregator)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
        }

        public async Task<List<DocumentQuestionCategoryViewModel>> GetDocumentQuestionCategories()
        {
            try
            {
                return await _apiService.Get<List<DocumentQuestionCategoryViewModel>>("DocumentQuestionCategory");
            }
            catch(System.Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return new List<DocumentQuestionCategoryViewModel>();
            }          
        }

        public async Task<List<DocumentQuestionViewModel>> GetDocumentQuestions()
        {
            try
            {
                return await _apiService.Get<List<DocumentQuestionViewModel>>("DocumentQuestion");
            }
            catch(System.Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return new List<DocumentQuestionViewModel>();
            }
           
        }

        public async Task<List<DocumentQuestionViewModel>> GetDocumentQuestionsForCategory(int categoryId)
        {
            try
            {
                // The category id goes into the route as given. A failure is reported and read as
                // no questions.
                return await _apiService.Get<List<DocumentQuestionViewModel>>($"DocumentQuestion/DocumentQuestionCategory/{categoryId}");
            }
            catch (System.Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return new List<DocumentQuestionViewModel>();
            }
        }

        public async Task<List<DocumentQuestionViewModel>> GetDocumentQuestionsByCategoryName(string category)
        {
            var categories = await GetDocumentQuestionCategories();

            // The category read passes a null reply through, so null is checked here. The failure
            // case already arrives as an empty list.
            if (categories == null) { return new List<DocumentQuestionViewModel>(); }

            // The name must match exactly, case included. The first of several categories with the
            // same name wins, and no match gives an empty list.
            var documentQuestionCategory = categories.FirstOrDefault(p => p.Name == category);

            if (documentQuestionCategory == null) { return new List<DocumentQuestionViewModel>(); }

            return await GetDocumentQuestionsForCategory(documentQuestionCategory.Id);
        }

        public async Task<List<DocumentQuestionCategoryViewModel>> GetApplicableHazards()
        {
            try
            {
                // The reply has the same category model as GetDocumentQuestionCategories but is
                // read from a different route.
                return await _apiService.Get<List<DocumentQuestionCategoryViewModel>>("DocumentQuestionCategory/ApplicableHazards");
            }
            catch (System.Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return new List<DocumentQuestionCategoryViewModel>();
            }
        }
    }

}
