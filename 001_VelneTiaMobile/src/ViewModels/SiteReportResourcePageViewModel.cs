/*
 * Edits or creates one resource line of a site report: description, reason, and planned and actual
 * counts. OnNavigatedTo reads the "SiteReport" and optional "Resource" parameters on the first
 * visit only. The page becomes read-only for a completed report, or for a resource that is pending
 * or already has an Id. Save checks that Description and Reason are not blank, stores the resource
 * with the report's references, sends it by its stored local id, and goes back.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;

namespace VelneTia.Mobile.ViewModels
{
    public class SiteReportResourcePageViewModel : ViewModelBase
    {

        #region BackingVariables

        SiteReport _siteReport;
        bool _published;
        /// <summary>
        /// 0 for a new resource, otherwise the loaded resource's LocalId, which is carried into the
        /// saved resource.
        /// </summary>
        int _localId;
        /// <summary>
        /// Not editable on this page. It is kept so Save can send back the loaded reference, and it
        /// stays null for a new resource.
        /// </summary>
        string _reference;
        string _description;
        string _reason;
        int _planned;
        int _actual;

        #endregion
        #region Services

        ISiteReportService _siteReportService { get; }
        IPageDialogService _pageDialogService { get; }

        #endregion
        #region Properties

        public bool Published
        {
            get { return _published; }
            set { SetProperty(ref _published, value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        public string Reason
        {
            get { return _reason; }
            set { SetProperty(ref _reason, value); }
        }

        public int Planned
        {
            get { return _planned; }
            set { SetProperty(ref _planned, value); }
        }

        public int Actual
        {
            get { return _actual; }
            set { SetProperty(ref _actual, value); }
        }

        #endregion

        #region Commands

        public DelegateCommand BackCommand { get; }
        public DelegateCommand SaveCommand { get; }

        #endregion

        #region Constructor

        public SiteReportResourcePageViewModel(INavigationService navigationService,
                                                IEventAggregator eventAggregator, 
                                                IPageDialogService pageDialogService, 
                                                ISiteReportService siteReportService) : base(navigationService, eventAggregator)
        {
            _siteReportService = siteReportService;
            _pageDialogService = pageDialogService;
            SaveCommand = new DelegateCommand(Save, CanExecute);
            BackCommand = new DelegateCommand(Back, CanExecute);
        }    

        #endregion

        #region Private Methods
        async void Save()
        {
            // Re-entry guard. Busy is cleared at the end whether or not validation passes.
            if (IsBusy) return;
            IsBusy = true;

            if (await Valid())
            {
                var resource = await _siteReportService.SaveSiteReportResource(new SiteReportResource()
                {
                    MobileReference = _siteReport.MobileReference,
                    LocalId = _localId,
                    Actual = Actual,
                    Planned = Planned,
                    Description = Description,
                    Reason = Reason,
                    ReportId = _siteReport.LocalId,
                    Reference = _reference,
                    SiteReportReference = _siteReport.Reference
                });

                // Uses the LocalId returned by the save rather than _localId, which is 0 for a new
                // resource.
                await _siteReportService.SendSiteReportResource(resource.LocalId);
                await _navigationService.GoBackAsync();
            }

            IsBusy = false;
        }

        /// <summary>
        /// Collects every missing field before showing a single alert. Example: both blank gives
        /// "Description" and "Reason" on separate lines and returns false. Planned and Actual are
        /// not checked, so 0 passes.
        /// </summary>
        async Task<bool> Valid()
        {
            var title = "The following information is required.";
            var missingFields = new StringBuilder();
            var valid = true;

            if (string.IsNullOrWhiteSpace(Description))
            {
                missingFields.AppendLine("Description");
                valid = false;
            }

            if (string.IsNullOrWhiteSpace(Reason))
            {
                missingFields.AppendLine("Reason");
                valid = false;
            }

            if (!valid)
            {
                await _pageDialogService.DisplayAlertAsync(title, missingFields.ToString(), "OK");
            }

            return valid;
        }

        async void Back()
        {
            IsBusy = true;

            // A read-only page has nothing to lose, so it goes back without asking.
            if (Published)
            {
                await _navigationService.GoBackAsync();
            }
            else
            {
                var answer = await _pageDialogService.DisplayAlertAsync("Cancel", "Any unsaved progress will be lost, do you wish to continue?", "Yes", "No");

                if (answer)
                {
                    await _navigationService.GoBackAsync();
                }
            }

            IsBusy = false;
        }

        void LoadResource(SiteReportResource resource)
        {
            // No resource means a new one, titled with today's short date. The edit fields are
            // left as they are.
            if (resource == null)
            {
                _localId = 0;
                Title = "Resource - " + DateTime.Now.ToShortDateString();
                return;
            }

            _localId = resource.LocalId;

            // Published is already set by OnNavigatedTo before this call, so the suffix reflects
            // both the report's completion and the resource's state.
            if (Published)
            {
                Title = resource.Reference + " (Readonly)";
            }
            else
            {
                Title = resource.Reference;
            }

            Description = resource.Description;
            _reference = resource.Reference;
            Reason = resource.Reason;
            Actual = resource.Actual;
            Planned = resource.Planned;
        }

        #endregion

        #region Overrides

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            IsBusy = true;

            // After the first load, later arrivals on this page do not reload, so values already
            // shown stay in place.
            if (_siteReport != null)
            {
                IsBusy = false;
                return;
            }

            if (parameters.TryGetValue<SiteReport>("SiteReport", out var siteReport))
            {
                _siteReport = siteReport;
                Published = siteReport.Complete;

                // The resource is optional; when it is absent it stays null and LoadResource
                // starts a new one.
                parameters.TryGetValue("Resource", out SiteReportResource resource);

                // A resource that is pending or already has a server Id is read-only even when the
                // report is not complete.
                if (resource != null && (resource.Pending || resource.Id.HasValue))
                {
                    Published = true;
                }

                LoadResource(resource);
            }
            else
            {
                return;
            }

            IsBusy = false;
        }

        #endregion
    }
}
