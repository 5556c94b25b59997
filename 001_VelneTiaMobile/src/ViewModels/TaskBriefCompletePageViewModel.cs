/*
 * Collects one employee's signature for a task brief and saves it as an employee signature record.
 * The employee is chosen in one of four ways: by typing a name, which OnPropertyChanged routes
 * through FilterEmployeeSuggestions; by tapping a suggestion; by scanning a barcode; or by
 * entering first name, surname and Cscs by hand. The view must assign SignatureFromStream and
 * ClearSignature before navigation reaches this view model, because OnNavigatedTo clears the form
 * through ClearEmployee, and Add reads the drawn signature. After a save the form is reset,
 * employees are reloaded and navigation ends on the signature list.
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
    public class TaskBriefCompletePageViewModel : ViewModelBase
    {
        private ITaskBriefService _taskBriefService { get; }

        private IPageDialogService _pageDialogService { get; }

        private IEmployeeService _employeeService { get; }

        private IEmployeeSignatureService _employeeSignatureService { get; }

        public int TaskBriefId { get; set; }

        private string _employeeSearch;
        public string EmployeeSearch
        {
            get => _employeeSearch;
            set => SetProperty(ref _employeeSearch, value);
        }

        /// <summary>
        /// Full employee list used for suggestions; it is null while ClearEmployee reloads it, and
        /// during that time FilterEmployeeSuggestions does nothing.
        /// </summary>
        private ObservableCollection<Employee> _employees;
        public ObservableCollection<Employee> Employees
        {
            get => _employees;
            set => SetProperty(ref _employees, value);
        }

        private ObservableCollection<Employee> _suggestedEmployees;
        public ObservableCollection<Employee> SuggestedEmployees
        {
            get => _suggestedEmployees;
            set => SetProperty(ref _suggestedEmployees, value);
        }

        private bool _showSuggestedEmployees;
        public bool ShowSuggestedEmployees
        {
            get => _showSuggestedEmployees;
            set => SetProperty(ref _showSuggestedEmployees, value);
        }

        /// <summary>
        /// The matched employee, or null when no employee is matched; when it is null, Add saves
        /// the hand-entered name and Cscs without an EmployeeId.
        /// </summary>
        private Employee _employee;
        public Employee Employee
        {
            get => _employee;
            set => SetProperty(ref _employee, value);
        }

        public DelegateCommand EmployeeSearchLostFocusCommand { get; }
        public DelegateCommand<object> SuggestedEmployeeClickedCommand { get; }

        private string _firstName;
        public string FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }

        private string _surname;

        public string Surname
        {
            get => _surname;
            set => SetProperty(ref _surname, value);
        }

        private string _cscs;
        public string Cscs
        {
            get => _cscs;
            set => SetProperty(ref _cscs, value);
        }

        public DelegateCommand ScanCommand { get; }

        /// <summary>
        /// Supplied by the view to read the drawn signature as bytes; a null or empty result fails
        /// ValidEmployee.
        /// </summary>
        public Func<Task<byte[]>> SignatureFromStream { get; set; }

        /// <summary>
        /// Supplied by the view; ClearEmployee invokes it without a null check, so it must be set
        /// before the first OnNavigatedTo.
        /// </summary>
        public Action ClearSignature { get; set; }

        public byte[] Signature { get; set; }

        public DelegateCommand AddCommand { get; }

        public TaskBriefCompletePageViewModel(
            INavigationService navigationService, 
            IEventAggregator eventAggregator, 
            ITaskBriefService taskBriefService, 
            IPageDialogService pageDialogService, 
            IEmployeeService employeeService,
            IEmployeeSignatureService employeeSignatureService)
            : base(navigationService, eventAggregator)
        {
            Title = "Signatures";

            _taskBriefService = taskBriefService;
            _pageDialogService = pageDialogService;
            _employeeService = employeeService;
            _employeeSignatureService = employeeSignatureService;

            EmployeeSearchLostFocusCommand = new DelegateCommand(EmployeeSearchLostFocus);
            SuggestedEmployeeClickedCommand = new DelegateCommand<object>(SuggestedEmployeeClicked);

            ScanCommand = new DelegateCommand(Scan, CanExecute);

            AddCommand = new DelegateCommand(Add, CanExecute);
        }

        private async void Add()
        {
            IsBusy = true;

            Signature = await SignatureFromStream();

            if (ValidEmployee())
            {
                // When no employee was matched, EmployeeId is null and the record carries only the
                // typed first name, surname and Cscs.
                await _employeeSignatureService.UpdateEmployeeSignature(new EmployeeSignature
                {
                    SignableBriefId = TaskBriefId,
                    EmployeeId = Employee?.Id,
                    FirstName = FirstName,
                    Surname = Surname,
                    Cscs = Cscs,
                    Signature = Signature
                });

                await ClearEmployee();

                var navParams = new NavigationParameters
                {
                    { "TaskBriefId", TaskBriefId }
                };

                // Navigation exceptions are caught and ignored, so IsBusy is still reset below.
                try
                {
                    // If the signature list is already in the navigation path, go back to it;
                    // otherwise the relative "../" path replaces this page with the list, so the
                    // stack ends on the list either way.
                    if (_navigationService.GetNavigationUriPath().Contains("TaskBriefCompleteList"))
                    {
                        await _navigationService.GoBackAsync(navParams);
                    }
                    else
                    {
                        await _navigationService.NavigateAsync($"../TaskBriefCompleteList", navParams);
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync($"Employee", "Please enter an employee and signature.", "OK");
            }

            IsBusy = false;
        }

        /// <summary>
        /// Valid when a signature was captured and either an employee is matched or first name,
        /// surname and Cscs are all non-blank; for example, a typed first name and surname with a
        /// blank Cscs and no match fails.
        /// </summary>
        private bool ValidEmployee()
        {
            if (Employee == null)
            {
                if (string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(Surname) || string.IsNullOrWhiteSpace(Cscs))
                {
                    return false;
                }
            }

            // sanity checks
            if (Signature == null || Signature.Length == 0)
            {
                return false;
            }

            return true;
        }

        private async void Scan()
        {
            IsBusy = true;

            string barCodeResult = string.Empty;

            // iOS scans through a platform service resolved as a new instance each time; other
            // platforms use the ZXing scanner, whose null result becomes an empty string.
            if (Device.RuntimePlatform == "iOS")
            {
                barCodeResult = await DependencyService.Get<IBarcodeScanner>(DependencyFetchTarget.NewInstance).ScanBarcode();
            }
            else
            {
                MobileBarcodeScanner scanner = new MobileBarcodeScanner();
                var result = await scanner.Scan();
                barCodeResult = result != null ? result.Text : string.Empty;
            }

            // An empty result from a cancelled scan is skipped.
            if (!string.IsNullOrEmpty(barCodeResult))
            {
                // The scanned text is used as the lookup key; a match fills the form the same way
                // as tapping a suggestion.
                Employee employee = await _employeeService.GetEmployee(barCodeResult);

                if (employee == null)
                {
                    await _pageDialogService.DisplayAlertAsync($"No Employees", $"No employees match barcode.", "OK");
                }
                else
                {
                    MatchedEmployee(employee);
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Setting EmployeeSearch reruns FilterEmployeeSuggestions, which calls this method again
        /// when Employees holds that full name; the repeated assignments change nothing, so
        /// SetProperty raises no more events and the recursion stops. The nested filter may show
        /// suggestions, but ShowSuggestedEmployees = false runs after it returns and hides them.
        /// </summary>
        private void MatchedEmployee(Employee employee)
        {
            Employee = employee;
            EmployeeSearch = employee.FullName;
            ShowSuggestedEmployees = false;
            FirstName = employee.FirstName;
            Surname = employee.Surname;
            Cscs = employee.Cscs;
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

        /// <summary>
        /// Does nothing without an integer TaskBriefId parameter; otherwise stores it and resets
        /// the form, which also loads the employees.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (!parameters.TryGetValue("TaskBriefId", out int taskBriefId))
            {
                return;
            }

            TaskBriefId = taskBriefId;

            await InitialiseEmployees();
        }

        private async Task InitialiseEmployees()
        {
            IsBusy = true;
            await ClearEmployee();
            IsBusy = false;
        }

        /// <summary>
        /// Employees is nulled before EmployeeSearch is cleared, so the search change triggers a
        /// filter that returns at once instead of matching against the old list. The list is
        /// fetched again at the end.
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
            Cscs = string.Empty;
            ClearSignature();
            Signature = null;

            var employees = await _employeeService.GetEmployees();
            Employees = new ObservableCollection<Employee>(employees);
        }

        /// <summary>
        /// Any assignment to EmployeeSearch, from the view or from code, reruns the suggestion
        /// filter.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == nameof(EmployeeSearch))
            {
                FilterEmployeeSuggestions();
            }
        }

        /// <summary>
        /// Matching ignores case: an exact full-name match selects that employee, and every full
        /// name containing the search text is suggested. For example, "smi" suggests "John Smith"
        /// without selecting him, while "john smith" also selects him.
        /// </summary>
        private void FilterEmployeeSuggestions()
        {
            if (Employees == null || !Employees.Any())
            {
                return;
            }

            var employee = Employees.FirstOrDefault(p => p.FullName.ToUpper() == EmployeeSearch.ToUpper());
            if (employee != null)
            {
                MatchedEmployee(employee);
            }
            else
            {
                // A non-matching search drops the selected employee but keeps the name fields, so
                // a hand-entered employee can still be saved.
                Employee = null;
            }

            if (string.IsNullOrWhiteSpace(EmployeeSearch))
            {
                SuggestedEmployees = null;
                ShowSuggestedEmployees = false;
                return;
            }

            var suggestedEmployees = Employees.Where(p => p.FullName.ToUpper().Contains(EmployeeSearch.ToUpper()));
            SuggestedEmployees = new ObservableCollection<Employee>(suggestedEmployees);

            ShowSuggestedEmployees = SuggestedEmployees.Count >= 1;
        }
    }
}
