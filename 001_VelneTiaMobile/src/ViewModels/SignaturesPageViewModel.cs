/*
 * Shows the signatures already saved for one daily risk assessment and links capturing more with
 * finishing. Tapping a signature offers to delete it, and Add opens the Signature page with the
 * assessment id. Complete moves on to CompletedBy only once at least one signature exists. The
 * list is reloaded each time the page arrives with an id, including the return from the Signature
 * page, and ShowOverlay is recomputed whenever the list is replaced.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System.Collections.ObjectModel;
using System.Linq;

namespace VelneTia.Mobile.ViewModels
{
    public class SignaturesPageViewModel : ViewModelBase
    {
        private IPageDialogService _pageDialogService { get; }
        private IEmployeeService _employeeService { get; }
        private IEmployeeSignatureService _employeeSignatureService { get; }
        private IDailyRiskAssessmentInstanceService _dailyRiskAssessmentInstanceService { get; }

        public int DailyRiskAssessmentId { get; set; }

        private ObservableCollection<EmployeeSignature> _employeeSignatures;
        public ObservableCollection<EmployeeSignature> EmployeeSignatures
        {
            get { return _employeeSignatures; }
            set { SetProperty(ref _employeeSignatures, value); }
        }

        private bool _showOverlay;
        public bool ShowOverlay
        {
            get { return _showOverlay; }
            set { SetProperty(ref _showOverlay, value); }
        }

        public DelegateCommand<object> EmployeeSignatureSelectedCommand { get; }
        public DelegateCommand RefreshEmployeeSignaturesCommand { get; }

        public DelegateCommand AddCommand { get; }
        public DelegateCommand CompleteCommand { get; }

        public SignaturesPageViewModel(INavigationService navigationService,
            IEventAggregator eventAggregator,
            IDailyRiskAssessmentInstanceService dailyRiskAssessmentInstanceService,
            IPageDialogService pageDialogService,
            IEmployeeService employeeService,
            IEmployeeSignatureService employeeSignatureService)
            : base(navigationService, eventAggregator)
        {
            Title = "Signature List";

            _pageDialogService = pageDialogService;
            _employeeSignatureService = employeeSignatureService;
            _dailyRiskAssessmentInstanceService = dailyRiskAssessmentInstanceService;

            EmployeeSignatureSelectedCommand = new DelegateCommand<object>(EmployeeSignatureSelected);
            RefreshEmployeeSignaturesCommand = new DelegateCommand(RefreshEmployeeSignatures, CanExecute);
            AddCommand = new DelegateCommand(Add, CanExecute);
            CompleteCommand = new DelegateCommand(Complete, CanExecute);
        }

        #region Commands

        /// <summary>
        /// Tapping acts as delete. Anything other than an EmployeeSignature, or a tap while
        /// CanExecute is false, is ignored, and nothing changes unless the user answers Yes.
        /// </summary>
        private async void EmployeeSignatureSelected(object item)
        {
            if (!(item is EmployeeSignature employeeSignature) || !CanExecute())
            {
                return;
            }

            IsBusy = true;

            if (await _pageDialogService.DisplayAlertAsync("Delete", "Do you wish to delete this employee signature?", "Yes", "No"))
            {
                await _employeeSignatureService.DeleteEmployeeSignature(employeeSignature);

                // Not awaited; it sets IsBusy itself and replaces the list once the reload
                // finishes.
                RefreshEmployeeSignatures();
            }

            IsBusy = false;
        }
        
        /// <summary>
        /// The Signature page saves and comes back through ../Signatures with the same id, which
        /// makes OnNavigatedTo here reload the list.
        /// </summary>
        private async void Add()
        {
            IsBusy = true;

            var parameters = new NavigationParameters { { "DailyRiskAssessmentId", DailyRiskAssessmentId } };
            await _navigationService.NavigateAsync("Signature", parameters);

            IsBusy = false;
        }

        /// <summary>
        /// With no signatures this returns silently, leaving the user on this page.
        /// </summary>
        private async void Complete()
        {
            if (EmployeeSignatures == null || !EmployeeSignatures.Any())
            {
                return;
            }

            IsBusy = true;

            var parameters = new NavigationParameters { { "DailyRiskAssessmentId", DailyRiskAssessmentId } };
            await _navigationService.NavigateAsync("CompletedBy", parameters);

            IsBusy = false;
        }

        #endregion Commands

        /// <summary>
        /// Without an int assessment id the page keeps whatever list it already shows.
        /// </summary>
        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (!parameters.TryGetValue<int>("DailyRiskAssessmentId", out int dailyRiskAssessmentId))
            {
                return;
            }

            DailyRiskAssessmentId = dailyRiskAssessmentId;

            RefreshEmployeeSignatures();
        }

        /// <summary>
        /// Assigning a new collection, rather than filling the old one, raises the change that
        /// updates ShowOverlay.
        /// </summary>
        private async void RefreshEmployeeSignatures()
        {
            IsBusy = true;

            var employeeSignatures = await _employeeSignatureService.GetEmployeeSignaturesByDailyRiskAssessmentId(DailyRiskAssessmentId);
            EmployeeSignatures = new ObservableCollection<EmployeeSignature>(employeeSignatures);
            IsBusy = false;
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == "EmployeeSignatures")
            {
                UpdateOverlayDisplay();
            }
        }

        /// <summary>
        /// True when the list is null or empty, as with zero saved signatures, and false once one
        /// exists.
        /// </summary>
        private void UpdateOverlayDisplay()
        {
            ShowOverlay = EmployeeSignatures == null || !EmployeeSignatures.Any();
        }
    }
}
