/*
 * Gives local storage access to SiteReportActivity rows through ServiceBase and holds the API,
 * event aggregator and last-sync dependencies passed to its constructor. It declares no methods of
 * its own, so every read and write comes from ServiceBase.
 */
using Prism.Events;
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels.Pva;

namespace VelneTia.Mobile.Services
{
    public class SiteReportActivityService : ServiceBase<VelneTia.Mobile.Models.SiteReportActivity>, ISiteReportActivityService
    {

        IApiService _apiService { get; }
        IEventAggregator _eventAggregator { get; }
        ILastSyncService _lastSyncService { get; }
        ISiteReportActivityDetailService _siteReportActivityDetailService { get; }

        public SiteReportActivityService(
            ILocalStorage localStorage,
            IApiService apiService,
            IEventAggregator eventAggregator,
            ILastSyncService lastSyncService)
            : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _lastSyncService = lastSyncService;

        }
    }
}
