/*
 * Backs a page that lists the emergency arrangement documents for the site of one daily risk
 * assessment and lets the user choose its first aider and fire warden. On navigation it reads the
 * assessment id from the parameters, syncs employees and fills both employee lists. It then loads
 * the assessment and that site's documents, and preselects the employees whose ids the assessment
 * already holds. Choosing a document opens the "Image" page with that document as a parameter.
 * Saving writes the two chosen employee ids back to the assessment and goes back.
 * DailyRiskAssessmentId is the key that every load and save reads.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using VelneTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    public class EmergencyArrangementsPageViewModel : ViewModelBase
    {
		private List<EmergencyArrangementDocumentViewModel> _emergencyArrangementDocuments;
		public List<EmergencyArrangementDocumentViewModel> EmergencyArrangementDocuments
		{
			get => _emergencyArrangementDocuments;
			set => SetProperty(ref _emergencyArrangementDocuments, value);
		}

		private ObservableCollection<Employee> _firstAiders;
		public ObservableCollection<Employee> FirstAiders
		{
			get => _firstAiders;
			set => SetProperty(ref _firstAiders, value);
		}

		private Employee _selectedFirstAider;
		public Employee SelectedFirstAider
		{
			get => _selectedFirstAider;
			set => SetProperty(ref _selectedFirstAider, value);
		}

		private ObservableCollection<Employee> _fireWardens;
		public ObservableCollection<Employee> FireWardens
		{
			get => _fireWardens;
			set => SetProperty(ref _fireWardens, value);
		}

		private Employee _selectedFireWarden;
		public Employee SelectedFireWarden
		{
			get => _selectedFireWarden;
			set => SetProperty(ref _selectedFireWarden, value);
		}

		private IEmergencyArrangementDocumentService _emergencyArrangementDocumentService { get; }
        private IDailyRiskAssessmentInstanceService _dailyRiskAssessmentInstanceService { get; }
        private IEmployeeService _employeeService { get; }
        private IPageDialogService _pageDialogService { get; }

        public DelegateCommand RefreshEmergencyArrangementDocumentsCommand { get; }
		public DelegateCommand<object> EmergencyArrangementDocumentSelectedCommand { get; }
        public DelegateCommand SaveCommand { get; }

        /// <summary>
        /// Set from the "DailyRiskAssessmentId" navigation parameter; it keeps its default of 0 if
        /// the page opens without one, and OnNavigatedTo then loads nothing.
        /// </summary>
        public int DailyRiskAssessmentId { get; set; }

        public EmergencyArrangementsPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IEmployeeService employeeService, IPageDialogService pageDialogService, IEmergencyArrangementDocumentService emergencyArrangementDocumentService, IDailyRiskAssessmentInstanceService dailyRiskAssessmentInstanceService)
            : base(navigationService, eventAggregator)
        {
			Title = "Emergency Arrangement Documents";

			_emergencyArrangementDocumentService = emergencyArrangementDocumentService;
            _dailyRiskAssessmentInstanceService = dailyRiskAssessmentInstanceService;
            _employeeService = employeeService;
            _pageDialogService = pageDialogService;

            // Refresh and Save are gated by the base CanExecute, but the selection command has no
            // gate, so EmergencyArrangementDocumentSelected calls CanExecute itself.
            RefreshEmergencyArrangementDocumentsCommand = new DelegateCommand(RefreshEmergencyArrangementDocuments, CanExecute);
            EmergencyArrangementDocumentSelectedCommand = new DelegateCommand<object>(EmergencyArrangementDocumentSelected);
            SaveCommand = new DelegateCommand(Save, CanExecute);
        }

		private async void RefreshEmergencyArrangementDocuments()
		{
			await LoadEmergencyArrangementDocuments();
		}

		private async void EmergencyArrangementDocumentSelected(object item)
		{
			// Drops taps on anything that is not a document view model, and taps made while
			// CanExecute returns false.
			if(!(item is EmergencyArrangementDocumentViewModel emergencyArrangementDocument) || !CanExecute())
			{
				return;
			}

			IsBusy = true;

            NavigationParameters parameters = new NavigationParameters
            {
                { "EmergencyArrangementDocument", emergencyArrangementDocument }
            };

            // The navigation is awaited, so IsBusy stays true until the page transition completes.
            await _navigationService.NavigateAsync("Image", parameters);

			IsBusy = false;
		}

        /// <summary>
        /// Validation runs first, and a missing employee shows an alert without writing anything.
        /// The assessment is then reread by id, so the update carries its other stored fields. If
        /// no assessment is found, the page stays open and only IsBusy is cleared.
        /// </summary>
        private async void Save()
        {
            IsBusy = true;

            if (await ValidForm())
            {
                DailyRiskAssessment dailyRiskAssessment = await _dailyRiskAssessmentInstanceService.GetDailyRiskAssessmentById(DailyRiskAssessmentId);

                if (dailyRiskAssessment != null)
                {
                    dailyRiskAssessment.FirstAiderId = SelectedFirstAider.Id;
                    dailyRiskAssessment.FireWardenId = SelectedFireWarden.Id;

                    await _dailyRiskAssessmentInstanceService.UpdateDailyRiskAssessmentInstance(dailyRiskAssessment);

                    // Goes back only after the update has completed.
                    await _navigationService.GoBackAsync();
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// The first aider is checked before the fire warden, so with neither selected only the
        /// first aider alert appears.
        /// </summary>
        private async Task<bool> ValidForm()
        {
            if (SelectedFirstAider == null)
            {
                await _pageDialogService.DisplayAlertAsync("First Aider", "Please select a first aider.", "OK");

                return false;
            }

            if (SelectedFireWarden == null)
            {
                await _pageDialogService.DisplayAlertAsync("Fire Warden", "Please select a fire warden.", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Documents and selections load only when the assessment has a site; without one, the list
        /// and both selections keep their previous values.
        /// </summary>
        private async Task LoadEmergencyArrangementDocuments()
		{
			IsBusy = true;

            DailyRiskAssessment dailyRiskAssessment = await _dailyRiskAssessmentInstanceService.GetDailyRiskAssessmentById(DailyRiskAssessmentId);

            if (dailyRiskAssessment != null)
            {
                if (dailyRiskAssessment.SiteId.HasValue)
                {
                    var emergencyArrangementDocuments = await _emergencyArrangementDocumentService.GetEmergencyArrangementDocuments(dailyRiskAssessment.SiteId.Value);

                    EmergencyArrangementDocuments = emergencyArrangementDocuments;

                    // Preselection depends on SyncEmployees having filled the lists first.
                    // FirstOrDefault gives null when the stored id matches no employee: a stored
                    // FirstAiderId of 7 with no employee 7 clears the selection, and ValidForm
                    // then blocks saving until one is picked.
                    if (FirstAiders != null && FirstAiders.Any())
                    {
                        SelectedFirstAider = FirstAiders.FirstOrDefault(p => p.Id == dailyRiskAssessment.FirstAiderId);
                    }

                    if (FireWardens != null && FireWardens.Any())
                    {
                        SelectedFireWarden = FireWardens.FirstOrDefault(p => p.Id == dailyRiskAssessment.FireWardenId);
                    }
                }
            }

            IsBusy = false;
		}

		public async override void OnNavigatedTo(NavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

            // Without an assessment id the method returns before any sync or load.
            if (parameters.TryGetValue("DailyRiskAssessmentId", out int dailyRiskAssessmentId))
            {
                DailyRiskAssessmentId = dailyRiskAssessmentId;
            }
            else
            {
                return;
            }

            // Employees are synced and listed before the documents load, because that load selects
            // from these lists.
            await SyncEmployees();

			await LoadEmergencyArrangementDocuments();
		}

        private async Task SyncEmployees()
        {
            IsBusy = true;

            // Both employee queries run only after the sync has completed.
            await _employeeService.SyncEmployees();

            var firstAiders = await _employeeService.GetFirstAiderEmployees();

            // Each list is replaced with a new collection, so the binding receives a property
            // change rather than item changes.
            FirstAiders = new ObservableCollection<Employee>(firstAiders);

            var fireWardens = await _employeeService.GetFireWardenEmployees();

            FireWardens = new ObservableCollection<Employee>(fireWardens);

            IsBusy = false;
        }
    }
}
