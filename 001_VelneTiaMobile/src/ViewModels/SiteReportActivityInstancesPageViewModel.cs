/*
 * Shows the activity instances recorded against one site report and lets the user refresh, open,
 * add or delete them. The report arrives through navigation parameters and is kept in _siteReport,
 * and Published mirrors its Complete flag. Load fills the list: it syncs activity details, then
 * fetches the instances for the report's LocalId. OnNavigatedTo, Refresh and Delete each end in
 * Load, so the list follows the service after every visit or change.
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
    public class SiteReportActivityInstancesPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only on the first navigation that carries a SiteReport; Load reads its LocalId, and
        /// Add and LoadSiteReportActivityInstance pass it on.
        /// </summary>
        private SiteReport _siteReport;
        private bool _published;

        private List<SiteReportActivityInstance> _siteReportActivityInstances;

        private IPageDialogService _pageDialogService { get; }
        private ISiteReportService _siteReportService { get; }
        private ISiteReportActivityDetailService _siteReportActivityDetailService { get; }

        public bool Published
        {
            get { return _published; }
            set { SetProperty(ref _published, value); }
        }

        public List<SiteReportActivityInstance> SiteReportActivityInstances
        {
            get { return _siteReportActivityInstances; }
            set { SetProperty(ref _siteReportActivityInstances, value); }
        }

        public DelegateCommand RefreshCommand { get; }
        public DelegateCommand<object> SelectedCommand { get; }
        public DelegateCommand AddCommand { get; }
        public DelegateCommand<object> DeleteCommand { get; }

        public SiteReportActivityInstancesPageViewModel(INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            ISiteReportService siteReportService,
            ISiteReportActivityDetailService siteReportActivityDetailService)
            : base(navigationService, eventAggregator)
        {
            Title = "Activities";

            _siteReportService = siteReportService;
            _pageDialogService = pageDialogService;
            _siteReportActivityDetailService = siteReportActivityDetailService;

            RefreshCommand = new DelegateCommand(Refresh, CanExecute);
            SelectedCommand = new DelegateCommand<object>(Selected);
            AddCommand = new DelegateCommand(Add, CanExecute);
            DeleteCommand = new DelegateCommand<object>(Delete);
        }

        /// <summary>
        /// After a Yes answer, Actual is zeroed and Reason cleared. That change is saved and synced
        /// for the instance's LocalId before the instance is deleted, so the sync is attempted with
        /// the cleared values while the record still exists. The list is then reloaded.
        /// </summary>
        private async void Delete(object item)
        {
            if (item is SiteReportActivityInstance siteReportActivityInstance && CanExecute())
            {
                var result = await _pageDialogService.DisplayAlertAsync("Delete", "Are you sure you wish to delete this activity?", "Yes", "No");

                if (!result)
                    return;

                IsBusy = true;

                siteReportActivityInstance.Actual = decimal.Zero;
                siteReportActivityInstance.Reason = string.Empty;

                await _siteReportService.UpdateSiteReportActivityInstance(siteReportActivityInstance);
                await _siteReportService.SyncSiteReportActivityInstance(siteReportActivityInstance.LocalId);

                await _siteReportService.DeleteSiteReportActivityInstance(siteReportActivityInstance);

                await Load();

                IsBusy = false;
            }
        }

        private async void Refresh()
        {
            await Load();
        }

        /// <summary>
        /// Passes only the report, so the add page receives no instance to edit.
        /// </summary>
        private async void Add()
        {
            var navParams = new NavigationParameters();
            navParams.Add("SiteReport", _siteReport);

            await _navigationService.NavigateAsync("AddSiteReportActivity", navParams);
        }

        /// <summary>
        /// Activity details are synced before the instances are fetched, and IsBusy stays true
        /// across both awaits.
        /// </summary>
        private async Task Load()
        {
            IsBusy = true;

            await _siteReportActivityDetailService.SyncSiteReportActivityDetails();

            SiteReportActivityInstances = await _siteReportService.GetSiteReportActivityInstances(_siteReport.LocalId);

            IsBusy = false;
        }

        /// <summary>
        /// Taps are ignored while busy, so a second tap cannot start another navigation.
        /// </summary>
        private async void Selected(object item)
        {
            if (IsBusy)
                return;

            if (item is SiteReportActivityInstance activityInstance && CanExecute())
            {
                IsBusy = true;

                await LoadSiteReportActivityInstance(activityInstance);

                IsBusy = false;
            }
        }
        /// <summary>
        /// Sends both the report and the chosen instance, so the target page can show that instance
        /// in the context of its report.
        /// </summary>
        private async Task LoadSiteReportActivityInstance(SiteReportActivityInstance siteReportActivityInstance)
        {
            var navParams = new NavigationParameters();
            navParams.Add("SiteReport", _siteReport);
            navParams.Add("SiteReportActivityInstance", siteReportActivityInstance);

            await _navigationService.NavigateAsync("SiteReportActivityInstance", navParams);
        }

        /// <summary>
        /// The report is captured only while _siteReport is null. Returning to this page keeps the
        /// first report and just reloads the list. A completed report also changes the title to
        /// read-only.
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
                    Title = "Activities (Readonly)";
            }

            await Load();

            IsBusy = false;
        }
    }
}
