/*
 * Keeps a report's question answers in local storage. Answers are read back by report id and saved
 * as a batch, each one inserted or updated on its own.
 */
namespace VelneTia.Mobile.Services
{
    using Prism.Events;
    using VelneTia.Mobile.Helpers;
    using VelneTia.Mobile.Models;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class SiteReportQuestionAnswerService : ServiceBase<SiteReportAnswer>, ISiteReportQuestionAnswerService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }

        public SiteReportQuestionAnswerService(ILocalStorage localStorage, IApiService apiService, IEventAggregator eventAggregator) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
        }

        public async Task<List<SiteReportAnswer>> GetSiteReportQuestionAnswers(int reportId)
        {
            return await GetManyAsync(p => p.ReportId == reportId);
        }

        public async Task SaveSiteReportQuestionAnswers(List<SiteReportAnswer> questionAnswers)
        {
            foreach (var questionAnswer in questionAnswers)
            {
                // A LocalId of 0 means the answer has not been stored, so it is inserted; any
                // other value updates the existing row. Each write is awaited in turn, so answers
                // before a failing one are already written, and a null list throws at the foreach.
                if(questionAnswer.LocalId == 0)
                {
                    await InsertAsync(questionAnswer);
                }
                else
                {
                    await UpdateAsync(questionAnswer);
                }
            }
        }
    }
}
