/*
 * Shows the snags of one site report and sends add, open and delete actions to the SiteReportSnag
 * page or to the report service. OnNavigatedTo takes the report once from the navigation
 * parameters and marks the page read-only when the report is complete. Every later arrival,
 * including a return from the snag page, reloads the list through LoadSnags. The report held in
 * _siteReport is shared by every action, so the commands rely on OnNavigatedTo having set it
 * first, and a selection or delete also asks CanExecute before going ahead.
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
    /// <summary>
    /// List of snags for one site report, which is taken from "SiteReport" on first arrival.
    /// </summary>
    public class SiteReportSnagsPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only in OnNavigatedTo, on the first arrival that carries a "SiteReport" parameter,
        /// and never replaced after that.
        /// </summary>
        private SiteReport _siteReport;
        private bool _published;

        private List<SiteReportSnag> _snags;

        private ISiteReportService _siteReportService { get; }
        private IPageDialogService _pageDialogService { get; }

        /// <summary>
        /// Copied once from the report's Complete flag; nothing in this class changes it
        /// afterwards.
        /// </summary>
        public bool Published
        {
            get { return _published; }
            set { SetProperty(ref _published, value); }
        }

        public List<SiteReportSnag> Snags
        {
            get { return _snags; }
            set { SetProperty(ref _snags, value); }
        }

        public DelegateCommand RefreshSnagsCommand { get; }
        public DelegateCommand<object> SnagSelectedCommand { get; }
        public DelegateCommand AddCommand { get; }
        public DelegateCommand<object> DeleteSnagCommand { get; }

        public SiteReportSnagsPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            ISiteReportService siteReportService,
            IPageDialogService pageDialogService)
            : base(navigationService, eventAggregator)
        {
            Title = "Snags";

            _siteReportService = siteReportService;
            _pageDialogService = pageDialogService;

            // Refresh and Add are built with CanExecute as their guard, while selection and delete
            // check it inside their handlers instead.
            RefreshSnagsCommand = new DelegateCommand(RefreshSnags, CanExecute);
            SnagSelectedCommand = new DelegateCommand<object>(SnagSelected);
            AddCommand = new DelegateCommand(Add, CanExecute);
            DeleteSnagCommand = new DelegateCommand<object>(DeleteSnag);
        }

        private async void DeleteSnag(object item)
        {
            // Non snag items are ignored. The confirmation comes before IsBusy is set, so
            // answering "No" leaves the busy flag untouched.
            if (item is SiteReportSnag snag && CanExecute())
            {
                var result = await _pageDialogService.DisplayAlertAsync("Delete", "Are you sure you wish to delete this snag?", "Yes", "No");

                if (!result)
                    return;

                IsBusy = true;

                await _siteReportService.DeleteSiteReportSnag(snag);
                // LoadSnags sets IsBusy to true and back to false on its own, so the reset that
                // follows only repeats its last step.
                await LoadSnags();

                IsBusy = false;
            }
        }

        private async void RefreshSnags()
        {
            await LoadSnags();
        }

        private async void Add()
        {
            IsBusy = true;

            var navParams = new NavigationParameters();
            // The same report object is handed on, so the snag page works against the report this
            // list was loaded for.
            navParams.Add("SiteReport", _siteReport);

            // Passing only the report makes the form treat it as a new snag, while selection also
            // passes "Snag".
            await _navigationService.NavigateAsync("SiteReportSnag", navParams);

            IsBusy = false;
        }

        private async Task LoadSnags()
        {
            IsBusy = true;

            // Reads _siteReport.LocalId, so this needs the report from OnNavigatedTo; the whole
            // list is replaced, which raises a single change for the binding.
            Snags = await _siteReportService.GetSiteReportSnags(_siteReport.LocalId);

            IsBusy = false;
        }

        private async void SnagSelected(object item)
        {
            if (item is SiteReportSnag snag && CanExecute())
            {
                IsBusy = true;

                await LoadSnag(snag);

                IsBusy = false;
            }
        }

        /// <summary>
        /// Unlike Add, this passes both "SiteReport" and "Snag", so the target page opens the
        /// existing snag.
        /// </summary>
        private async Task LoadSnag(SiteReportSnag snag)
        {
            var navParams = new NavigationParameters();
            navParams.Add("SiteReport", _siteReport);
            navParams.Add("Snag", snag);

            await _navigationService.NavigateAsync("SiteReportSnag", navParams);
        }

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            IsBusy = true;

            // The report is taken once, and later navigations back only reload the list, so saved
            // or deleted snags show up.
            if (_siteReport == null)
            {
                // With no report on the first arrival, the busy flag is cleared and the list stays
                // unloaded.
                if (!parameters.TryGetValue("SiteReport", out SiteReport siteReport))
                {
                    IsBusy = false;
                    return;
                }

                _siteReport = siteReport;
                // For a complete report the title gains "(Readonly)", and Published tells the view
                // to treat the list as read-only.
                Published = siteReport.Complete;

                if (Published)
                    Title = "Snags (Readonly)";
            }

            await LoadSnags();

            IsBusy = false;
        }
    }
}
