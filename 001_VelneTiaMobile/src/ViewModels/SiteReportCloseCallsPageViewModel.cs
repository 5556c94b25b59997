/*
 * Lists the close calls of one site report and lets the user refresh, open, add or delete them.
 * The report is taken from navigation parameters on the first visit and kept. Every visit then
 * reloads the list with GetCloseCalls for the report's LocalId, so changes made on the close call
 * page show on return. Opening and adding both navigate to the SiteReportCloseCall page with the
 * report. Only opening also passes the chosen close call, which that page loads instead of
 * starting a new one.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    public class SiteReportCloseCallsPageViewModel : ViewModelBase
    {
        private SiteReport _siteReport;
        private bool _published;

        private List<SiteReportCloseCall> _closeCalls;

        private ISiteReportService _siteReportService { get; }
        private IPageDialogService _pageDialogService { get; }

        public bool Published
        {
            get { return _published; }
            set { SetProperty(ref _published, value); }
        }

        public List<SiteReportCloseCall> CloseCalls
        {
            get { return _closeCalls; }
            set { SetProperty(ref _closeCalls, value); }
        }

        public DelegateCommand RefreshCloseCallsCommand { get; }
        public DelegateCommand<object> CloseCallSelectedCommand { get; }
        public DelegateCommand AddCommand { get; }
        public DelegateCommand<object> DeleteCloseCallCommand { get; }

        public SiteReportCloseCallsPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            ISiteReportService siteReportService,
            IPageDialogService pageDialogService)
            : base(navigationService, eventAggregator)
        {
            Title = "Close Calls";

            _siteReportService = siteReportService;
            _pageDialogService = pageDialogService;

            RefreshCloseCallsCommand = new DelegateCommand(RefreshCloseCalls, CanExecute);
            CloseCallSelectedCommand = new DelegateCommand<object>(CloseCallSelected);
            AddCommand = new DelegateCommand(Add, CanExecute);
            DeleteCloseCallCommand = new DelegateCommand<object>(DeleteCloseCall);
        }

        /// <summary>
        /// Nothing is deleted unless the user answers Yes; the list is reloaded afterwards so the
        /// removed entry disappears.
        /// </summary>
        private async void DeleteCloseCall(object item)
        {
            if (item is SiteReportCloseCall closeCall && CanExecute())
            {
                var result = await _pageDialogService.DisplayAlertAsync("Delete", "Are you sure you wish to delete this close call?", "Yes", "No");
                
                if (!result)
                    return;

                IsBusy = true;

                await _siteReportService.DeleteSiteReportCloseCall(closeCall);
                await LoadCloseCalls();

                IsBusy = false;
            }
        }

        private async void RefreshCloseCalls()
        {
            await LoadCloseCalls();
        }

        /// <summary>
        /// Passes only the report and no CloseCall, so the target page starts a new close call.
        /// </summary>
        private async void Add()
        {
            IsBusy = true;

            var navParams = new NavigationParameters();
            navParams.Add("SiteReport", _siteReport);

            await _navigationService.NavigateAsync("SiteReportCloseCall", navParams);

            IsBusy = false;
        }

        /// <summary>
        /// Reads _siteReport.LocalId, so it depends on OnNavigatedTo having stored the report.
        /// </summary>
        private async Task LoadCloseCalls()
        {
            IsBusy = true;

            CloseCalls = await _siteReportService.GetCloseCalls(_siteReport.LocalId);

            IsBusy = false;
        }

        private async void CloseCallSelected(object item)
        {
            if (item is SiteReportCloseCall closeCall && CanExecute())
            {
                IsBusy = true;

                await LoadCloseCall(closeCall);

                IsBusy = false;
            }
        }

        private async Task LoadCloseCall(SiteReportCloseCall closeCall)
        {
            var navParams = new NavigationParameters();
            navParams.Add("SiteReport", _siteReport);
            navParams.Add("CloseCall", closeCall);

            await _navigationService.NavigateAsync("SiteReportCloseCall", navParams);
        }

        /// <summary>
        /// The report is captured only on the first visit, and the title changes to read-only when
        /// the report is Complete. The list is reloaded on every visit.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            IsBusy = true;

            if (_siteReport == null)
            {
                if (!parameters.TryGetValue("SiteReport", out SiteReport siteReport))
                    return;

                _siteReport = siteReport;
                Published = siteReport.Complete;

                if (Published)
                    Title = "Close Calls (Readonly)";
            }

            await LoadCloseCalls();

            IsBusy = false;
        }
    }
}
