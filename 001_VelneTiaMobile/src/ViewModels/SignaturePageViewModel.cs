/*
 * Drives a page that records one employee's signature against a daily risk assessment. The
 * employee is found in one of three ways: a barcode scan, picking from suggestions filtered from
 * the locally stored employee list as a name is typed, or typing a first name and surname that
 * match no one. When the page arrives with an assessment id, the form is reset and the employees
 * are synced and reloaded. Add reads the drawn signature through a delegate the page supplies,
 * saves it, resets the form and returns to the signature list. Typing, picking and scanning all
 * end in MatchedEmployee, which keeps the search text, the selected employee and the name fields
 * in step.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Mobile;

namespace VelneTia.Mobile.ViewModels
{
    public class SignaturePageViewModel : ViewModelBase
    {
        private IPageDialogService _pageDialogService { get; }
        private IEmployeeService _employeeService { get; }
        private IEmployeeSignatureService _employeeSignatureService { get; }

        public int DailyRiskAssessmentId { get; set; }

        private string _employeeSearch;
        public string EmployeeSearch
        {
            get { return _employeeSearch; }
            set { SetProperty(ref _employeeSearch, value); }
        }

        private ObservableCollection<Employee> _employees;
        public ObservableCollection<Employee> Employees
        {
            get { return _employees; }
            set { SetProperty(ref _employees, value); }
        }

        private ObservableCollection<Employee> _suggestedEmployees;
        public ObservableCollection<Employee> SuggestedEmployees
        {
            get { return _suggestedEmployees; }
            set { SetProperty(ref _suggestedEmployees, value); }
        }

        private bool _showSuggestedEmployees;
        public bool ShowSuggestedEmployees
        {
            get { return _showSuggestedEmployees; }
            set { SetProperty(ref _showSuggestedEmployees, value); }
        }

        private Employee _employee;
        public Employee Employee
        {
            get { return _employee; }
            set { SetProperty(ref _employee, value); }
        }

        public DelegateCommand EmployeeSearchLostFocusCommand { get; }

        public DelegateCommand<object> SuggestedEmployeeClickedCommand { get; }

        private string _firstName;
        public string FirstName
        {
            get { return _firstName; }
            set { SetProperty(ref _firstName, value); }
        }

        private string _surname;
        public string Surname
        {
            get { return _surname; }
            set { SetProperty(ref _surname, value); }
        }

        public DelegateCommand ScanCommand { get; }
        /// <summary>
        /// Set by the page; Add awaits it to get the drawn signature as bytes, so it must be
        /// assigned before Add runs.
        /// </summary>
        public Func<Task<byte[]>> SignatureFromStream { get; set; }
        /// <summary>
        /// Called without a null check by ClearEmployee. That runs on navigation with an assessment
        /// id and after each save, so the page must assign this first.
        /// </summary>
        public Action ClearSignature { get; set; }
        public byte[] Signature { get; set; }

        public DelegateCommand AddCommand { get; }

        public SignaturePageViewModel(INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            IEmployeeService employeeService,
            IEmployeeSignatureService employeeSignatureService)
            : base(navigationService, eventAggregator)
        {
            Title = "Signatures";

            _pageDialogService = pageDialogService;
            _employeeService = employeeService;
            _employeeSignatureService = employeeSignatureService;

            EmployeeSearchLostFocusCommand = new DelegateCommand(EmployeeSearchLostFocus);
            SuggestedEmployeeClickedCommand = new DelegateCommand<object>(SuggestedEmployeeClicked);
            ScanCommand = new DelegateCommand(Scan, CanExecute);
            AddCommand = new DelegateCommand(Add, CanExecute);
        }

        #region Commands

        private async void Add()
        {
            IsBusy = true;

            // The signature is read before validation because ValidEmployee checks these bytes.
            Signature = await SignatureFromStream();

            if (ValidEmployee())
            {
                // EmployeeId is null when the names were typed freely. For a matched employee, the
                // names were copied from it in MatchedEmployee, so they are sent in both cases.
                await _employeeSignatureService.UpdateEmployeeSignature(new EmployeeSignature
                {
                    DailyRiskAssessmentId = DailyRiskAssessmentId,
                    EmployeeId = Employee?.Id,
                    FirstName = FirstName,
                    Surname = Surname,
                    Signature = Signature
                });

                // Awaited before navigating, so the form is blank and the employee list is
                // reloaded if this page is shown again.
                await ClearEmployee();

                var parameters = new NavigationParameters { { "DailyRiskAssessmentId", DailyRiskAssessmentId } };
                // In Prism the leading ../ removes this page before Signatures is pushed, and the
                // id lets that page reload its list.
                await _navigationService.NavigateAsync("../Signatures", parameters);
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync("Employee", "Please enter an employee and signature.", "OK");
            }

            IsBusy = false;
        }

        /// <summary>
        /// An employee passes if one was matched, or if both typed names are non-blank; a non-empty
        /// signature is needed in every case. For example, no match with FirstName "Ann" and
        /// Surname " " fails, and so does a match with a zero-length signature.
        /// </summary>
        private bool ValidEmployee()
        {
            if (Employee == null)
            {
                if (string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(Surname))
                {
                    return false;
                }
            }

            if (Signature == null || Signature.Length == 0)
            {
                return false;
            }

            return true;
        }

        private async void Scan()
        {
            IsBusy = true;

            string barcode = string.Empty;

            // On iOS a platform scanner service is resolved as a new instance on each call. Other
            // platforms use the ZXing scanner, whose null result on cancel becomes an empty
            // string.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                barcode = await DependencyService.Get<IBarcodeScanner>(DependencyFetchTarget.NewInstance).ScanBarcode();
            }
            else
            {
                var scanner = new MobileBarcodeScanner();
                var result = await scanner.Scan();

                barcode = result != null ? result.Text : string.Empty;
            }

            // An empty barcode from a cancelled scan is skipped, as null is.
            if (!string.IsNullOrEmpty(barcode))
            {
                Employee employee = await _employeeService.GetEmployee(barcode);
                if (employee == null)
                {
                    await _pageDialogService.DisplayAlertAsync("No Employees", "No employees match barcode.", "OK");
                }
                else
                {
                    MatchedEmployee(employee);
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Setting EmployeeSearch reruns FilterEmployeeSuggestions, whose exact-name match calls
        /// back in here. The nested set of the same text raises no change, so the calls stop there.
        /// That filter ends by opening the suggestion list, so ShowSuggestedEmployees is set false
        /// only after the search text, to keep the list closed.
        /// </summary>
        private void MatchedEmployee(Employee employee)
        {
            Employee = employee;
            EmployeeSearch = employee.FullName;

            ShowSuggestedEmployees = false;

            FirstName = employee.FirstName;
            Surname = employee.Surname;
        }

        private void EmployeeSearchLostFocus()
        {
            ShowSuggestedEmployees = false;
        }

        private void SuggestedEmployeeClicked(object suggestedEmployeeClicked)
        {
            if (!(suggestedEmployeeClicked is Employee employee))
            {
                return;
            }

            MatchedEmployee(employee);
        }

        #endregion Commands

        /// <summary>
        /// Without an int assessment id nothing is reset or loaded, and any earlier id is kept.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (!parameters.TryGetValue<int>("DailyRiskAssessmentId", out int dailyRiskAssessmentId))
            {
                return;
            }

            DailyRiskAssessmentId = dailyRiskAssessmentId;

            await InitialiseEmployees();
        }

        private async Task InitialiseEmployees()
        {
            IsBusy = true;

            await ClearEmployee();

            IsBusy = false;
        }

        /// <summary>
        /// Employees is cleared before EmployeeSearch, so the filter triggered by emptying the
        /// search returns at once instead of matching against the old list. The fresh list is
        /// assigned only after the sync, and suggestions stay off until then.
        /// </summary>
        private async Task ClearEmployee()
        {
            Employee = null;
            Employees = null;
            EmployeeSearch = string.Empty;
            SuggestedEmployees = null;
            ShowSuggestedEmployees = false;
            FirstName = string.Empty;
            Surname = string.Empty;
            ClearSignature();
            Signature = null;

            await SyncEmployees();

            var employees = await _employeeService.GetEmployees();
            Employees = new ObservableCollection<Employee>(employees);
        }

        /// <summary>
        /// ClearEmployee awaits this before GetEmployees, so the local list is read only after the
        /// sync finishes.
        /// </summary>
        private async Task SyncEmployees()
        {
            IsBusy = true;

            await _employeeService.SyncEmployees();

            IsBusy = false;
        }

        #region Bind To Control

        /// <summary>
        /// Any change to EmployeeSearch, from the bound entry or from code, reruns the filter.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if(args.PropertyName == "EmployeeSearch")
            {
                FilterEmployeeSuggestions();
            }
        }

        /// <summary>
        /// Does nothing until Employees holds an item. An exact case-insensitive full-name match
        /// selects that employee, and any other text clears Employee so an old match is not saved.
        /// Non-blank text then suggests every employee whose full name contains it, ignoring case.
        /// With "Ann Lee" and "Joanne Park", typing "ann" selects no one and suggests both.
        /// </summary>
        private void FilterEmployeeSuggestions()
        {
            if (Employees == null || !Employees.Any())
            {
                return;
            }

            var matchedEmployee = Employees.FirstOrDefault(p => p.FullName.ToUpper() == EmployeeSearch.ToUpper());
            if (matchedEmployee != null)
            {
                MatchedEmployee(matchedEmployee);
            }
            else
            {
                Employee = null;
            }

            if (string.IsNullOrWhiteSpace(EmployeeSearch))
            {
                SuggestedEmployees = null;
                ShowSuggestedEmployees = false;
                return;
            }

            var filteredEmployees = Employees.Where(p => p.FullName.ToUpper().Contains(EmployeeSearch.ToUpper()));

            SuggestedEmployees = new ObservableCollection<Employee>(filteredEmployees);
            ShowSuggestedEmployees = SuggestedEmployees.Count >= 1;
        }

        #endregion Bind To Control	
    }
}
