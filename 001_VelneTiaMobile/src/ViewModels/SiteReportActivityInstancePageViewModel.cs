/*
 * Edits the actual figure and reason of one activity instance in a site report. OnNavigatedTo
 * takes the report and the instance from navigation parameters once. Actual and Reason are edited
 * as separate properties and copied onto the instance only when Save passes validation; the
 * instance is then updated, synced by LocalId, and the page closes. A completed report sets
 * Published, which adds a read-only title and lets Back leave without a prompt.
 */
using Prism.AppModel;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System.Text;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    public class SiteReportActivityInstancePageViewModel : ViewModelBase
    {
        private ISiteReportService _siteReportService { get; }
        private IPageDialogService _pageDialogService { get; }

        public SiteReportActivityInstancePageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService pageDialogService, ISiteReportService siteReportService) : base(navigationService, eventAggregator)
        {
            _siteReportService = siteReportService;
            _pageDialogService = pageDialogService;

            SaveCommand = new DelegateCommand(Save, CanExecute);
            BackCommand = new DelegateCommand(Back, CanExecute);
        }

        /// <summary>
        /// Report passed in on the first arrival. Once it is set, later arrivals skip setup, so
        /// values being edited are not overwritten from the instance.
        /// </summary>
        private SiteReport _siteReport;

        private SiteReportActivityInstance _siteReportActivityInstance;
        public SiteReportActivityInstance SiteReportActivityInstance
        {
            get => _siteReportActivityInstance;
            set => SetProperty(ref _siteReportActivityInstance, value);
        }

        private bool _published;
        public bool Published
        {
            get => _published;
            set => SetProperty(ref _published, value);
        }

        private decimal _actual;
        public decimal Actual
        {
            get => _actual;
            set => SetProperty(ref _actual, value);
        }

        private string _reason;
        public string Reason
        {
            get => _reason;
            set => SetProperty(ref _reason, value);
        }

        public DelegateCommand BackCommand { get; }
        public DelegateCommand SaveCommand { get; }

        /// <summary>
        /// The IsBusy check makes a second tap return at once while a save is in progress. Nothing
        /// is written to the instance or sent to the service unless validation passes.
        /// </summary>
        private async void Save()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            if (await Valid())
            {
                SiteReportActivityInstance.Actual = Actual;
                SiteReportActivityInstance.Reason = Reason;
                await _siteReportService.UpdateSiteReportActivityInstance(SiteReportActivityInstance);
                await _siteReportService.SyncSiteReportActivityInstance(SiteReportActivityInstance.LocalId);
                await _navigationService.GoBackAsync();
            }
            IsBusy = false;
        }

        /// <summary>
        /// Actual must be above zero, and Reason must contain non-whitespace text. Each failure
        /// adds its field name as a line of a single alert. Example: Actual 0 and Reason "  " list
        /// both names and return false.
        /// </summary>
        private async Task<bool> Valid()
        {
            var messageTitle = "The following information is required.";
            var messageDesc = new StringBuilder();
            var valid = true;
            if (Actual <= 0)
            {
                messageDesc.AppendLine($"Actual");
                valid = false;
            }
            if (string.IsNullOrWhiteSpace(Reason))
            {
                messageDesc.AppendLine($"Reason");
                valid = false;
            }
            if (!valid)
            {
                await _pageDialogService.DisplayAlertAsync(messageTitle, messageDesc.ToString(), "OK");
            }
            return valid;
        }

        /// <summary>
        /// An unpublished page asks for confirmation first, because Actual and Reason reach the
        /// instance only through Save; a published page leaves directly.
        /// </summary>
        private async void Back()
        {
            IsBusy = true;
            if (Published)
            {
                await _navigationService.GoBackAsync();
            }
            else if (await _pageDialogService.DisplayAlertAsync("Cancel", "Any unsaved progress will be lost, do you wish to continue?", "Yes", "No"))
            {
                await _navigationService.GoBackAsync();
            }
            IsBusy = false;
        }

        /// <summary>
        /// Copies the instance's values into the editable properties, so changes stay off the
        /// instance until Save copies them back.
        /// </summary>
        private void LoadActivity(SiteReportActivityInstance siteReportActivityInstance)
        {
            SiteReportActivityInstance = siteReportActivityInstance;
            Actual = siteReportActivityInstance.Actual;
            Reason = siteReportActivityInstance.Reason;
        }

        /// <summary>
        /// Setup runs only on the first arrival that carries a "SiteReport" parameter. The instance
        /// comes from the "SiteReportActivityInstance" parameter, and its DisplayName becomes the
        /// title, with " (Readonly)" appended when the report is complete.
        /// </summary>
        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            IsBusy = true;
            if (_siteReport != null)
            {
                IsBusy = false;
                return;
            }
            if (!parameters.TryGetValue<SiteReport>("SiteReport", out SiteReport siteReport))
            {
                return;
            }
            _siteReport = siteReport;
            Published = siteReport.Complete;
            parameters.TryGetValue<SiteReportActivityInstance>("SiteReportActivityInstance", out SiteReportActivityInstance siteReportActivityInstance);
            Title = Published ? siteReportActivityInstance.DisplayName + " (Readonly)" : siteReportActivityInstance.DisplayName;
            LoadActivity(siteReportActivityInstance);
            IsBusy = false;
        }
    }
}
