/*
 * Acts as a modal picker that lists emails, distribution lists or projects, lets the user toggle
 * entries, and returns the selected ones to the calling page. OnNavigatedTo reads "Type" and an
 * optional "Current" list and loads the matching kind into a master list. Entries already present
 * in Current are dropped by LocalId, the rest are sorted, and the result is copied into the bound
 * EmailDistributionTypes. Search rebuilds the shown collection from the master list. Because both
 * collections hold the same row objects, Selected flags survive filtering. For emails, a leading
 * "Add New Email..." row opens an inline form, and a validated entry from it joins both lists
 * already selected. AddEmails closes the modal and passes every selected master row back under
 * "Added".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Enums;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;

namespace VelneTia.Mobile.ViewModels
{
    public class AddEmailPageViewModel : ViewModelBase
    {
        #region - Fields -

        private string _search;
        /// <summary>
        /// Holds every loaded row. EmailDistributionTypes is always built from it, and both share
        /// the same row objects, so toggling Selected on a shown row also changes the master.
        /// </summary>
        private List<EmailDistributionTypeViewModel> _emailDistributionTypesMaster = new List<EmailDistributionTypeViewModel>();
        /// <summary>
        /// Replaced by loads and searches, which recomputes the overlay. CreateNewEmail is the one
        /// place that adds to it in place.
        /// </summary>
        private ObservableCollection<EmailDistributionTypeViewModel> _emailDistributionTypes;
        private bool _showOverlay;
        private bool _showCreateEmail;
        /// <summary>
        /// 1 normally and 0.2 while the create-email form is open. CancelNewEmail sets it.
        /// </summary>
        private double _backgroundOpacity;
        private bool _hasItemsSelected;
        private string _newName;
        private string _newEmail;
        private bool _invalidEmail;
        private string _invalidEmailMessage;

        #endregion

        #region - Services -

        private IPageDialogService _pageDialogService { get; }
        private IEmailService _emailService { get; }
        private IDistributionListService _distributionListService { get; }
        private IProjectService _projectService { get; }

        #endregion

        #region - Public properties -

        public string Search
        {
            get => _search;
            set => SetProperty(ref _search, value);
        }

        public ObservableCollection<EmailDistributionTypeViewModel> EmailDistributionTypes
        {
            get => _emailDistributionTypes;
            set => SetProperty(ref _emailDistributionTypes, value);
        }

        public bool ShowOverlay
        {
            get => _showOverlay;
            set => SetProperty(ref _showOverlay, value);
        }

        public bool ShowCreateEmail
        {
            get => _showCreateEmail;
            set => SetProperty(ref _showCreateEmail, value);
        }

        public double BackgroundOpacity
        {
            get => _backgroundOpacity;
            set => SetProperty(ref _backgroundOpacity, value);
        }

        public bool HasItemsSelected
        {
            get => _hasItemsSelected;
            set => SetProperty(ref _hasItemsSelected, value);
        }

        public string NewName
        {
            get => _newName;
            set => SetProperty(ref _newName, value);
        }

        public string NewEmail
        {
            get => _newEmail;
            set => SetProperty(ref _newEmail, value);
        }

        public bool InvalidEmail
        {
            get => _invalidEmail;
            set => SetProperty(ref _invalidEmail, value);
        }

        public string InvalidEmailMessage
        {
            get => _invalidEmailMessage;
            set => SetProperty(ref _invalidEmailMessage, value);
        }

        #endregion

        #region - Command -

        public DelegateCommand<object> EmailSelectedCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand AddEmailsCommand { get; }
        public DelegateCommand CancelNewEmailCommand { get; }
        public DelegateCommand CreateNewEmailCommand { get; }

        #endregion

        #region - Constructors

        public AddEmailPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            IEmailService emailService,
            IDistributionListService distributionListService,
            IProjectService projectService)
            : base(navigationService, eventAggregator)
        {
            _pageDialogService = pageDialogService;
            _emailService = emailService;
            _distributionListService = distributionListService;
            _projectService = projectService;

            EmailSelectedCommand = new DelegateCommand<object>(EmailSelected);
            BackCommand = new DelegateCommand(Back, CanExecute);
            AddEmailsCommand = new DelegateCommand(AddEmails, CanExecute);
            CancelNewEmailCommand = new DelegateCommand(CancelNewEmail, CanExecute);
            CreateNewEmailCommand = new DelegateCommand(CreateNewEmail, CanExecute);

            // Starts fully opaque with nothing selected, before any list is loaded.
            BackgroundOpacity = 1;
            HasItemsSelected = false;
        }

        private void EmailSelected(object item)
        {
            if (item is EmailDistributionTypeViewModel email && CanExecute())
            {
                IsBusy = true;

                // The "Add New Email..." row is never toggled as a selection. It flips the create
                // form open or closed instead.
                if (email.Type == EmailDistributionType.NewEmail)
                {
                    CancelNewEmail();
                }
                else
                {
                    // Toggling an ordinary row also clears any leftover validation message from
                    // the create form.
                    ShowError(false);
                    email.Selected = !email.Selected;
                }

                HaveItems();

                IsBusy = false;
            }
        }

        /// <summary>
        /// Reads the full list, so items selected and then hidden by a search are counted.
        /// </summary>
        private void HaveItems() => HasItemsSelected = _emailDistributionTypesMaster.Any(p => p.Selected);

        private void CancelNewEmail()
        {
            IsBusy = true;
            
            // Works as a toggle, so the same method opens the form (from EmailSelected) and closes
            // it (after CreateNewEmail succeeds or from CancelNewEmailCommand).
            ShowCreateEmail = !ShowCreateEmail;
            BackgroundOpacity = ShowCreateEmail ? 0.2 : 1;

            IsBusy = false;
        }

        /// <summary>
        /// A valid new address is added to the shown and the full list, already selected, but not
        /// saved through the email service.
        /// </summary>
        private void CreateNewEmail()
        {
            IsBusy = true;

            var error = ValidNewEmail();

            if (string.IsNullOrWhiteSpace(error))
            {
                ShowError(false);

                var newEmail = new EmailDistributionTypeViewModel
                {
                    Type = EmailDistributionType.Email,
                    Name = NewName,
                    Value = NewEmail,
                    Selected = true
                };
                // The row goes into the master so that later search rebuilds keep it. It is
                // appended to both lists at the end, not placed in sorted order.
                _emailDistributionTypesMaster.Add(newEmail);
                EmailDistributionTypes.Add(newEmail);

                HaveItems();
                // ShowCreateEmail is true at this point, so the toggle closes the form and
                // restores opacity 1.
                CancelNewEmail();
            }
            else
            {
                // On failure the form stays open and the first validation message is shown.
                ShowError(true, error);
            }

            IsBusy = false;
        }

        private void ShowError(bool show, string error = null)
        {
            InvalidEmail = show;
            InvalidEmailMessage = error;
        }

        /// <summary>
        /// Checks run in order, and the first failure is returned: a missing name, then a missing
        /// address, then an address that MailAddress cannot parse. An empty string means the entry
        /// is valid. Example: a name with the address "not-an-address" makes MailAddress throw
        /// FormatException, which gives "Invalid email address".
        /// </summary>
        private string ValidNewEmail()
        {
            string error = string.Empty;

            if (string.IsNullOrWhiteSpace(NewName))
            {
                error = "A name is required";
                return error;
            }

            if (!string.IsNullOrWhiteSpace(NewEmail))
            {
                try
                {
                    // The instance is discarded. It is built only to see whether the address
                    // parses.
                    _ = new MailAddress(NewEmail);
                }
                catch (FormatException)
                {
                    error = "Invalid email address";
                    return error;
                }
            }
            else
            {
                error = "An email address is required";
                return error;
            }

            return error;
        }

        private async void Back()
        {
            IsBusy = true;

            // Closes the modal without parameters, so the caller receives no "Added" list.
            await _navigationService.GoBackAsync(useModalNavigation: true, animated: true);

            IsBusy = false;
        }

        private async void AddEmails()
        {
            IsBusy = true;

            // The query runs when ToList is called below, so it picks up the current selection
            // state, of items hidden by a search too.
            var selectedEmails = _emailDistributionTypesMaster.Where(p => p.Selected);

            var parameters = new NavigationParameters
            {
                { "Added", selectedEmails.ToList() }
            };

            // Closing the modal hands the caller the selected rows under "Added", including rows
            // created on this page.
            await _navigationService.GoBackAsync(parameters, useModalNavigation: true, animated: true);

            IsBusy = false;
        }

        private async Task LoadEmails(List<EmailDistributionTypeViewModel> current)
        {
            Title = "Select Emails";

            // A null or empty result leaves the master empty. The filter step below still inserts
            // the "Add New Email..." row.
            var emails = await _emailService.GetAll();

            _emailDistributionTypesMaster = emails != null && emails.Any()
                ? new List<EmailDistributionTypeViewModel>(emails.Select(p => new EmailDistributionTypeViewModel
                {
                    LocalId = p.LocalId,
                    Id = p.Id,
                    Type = EmailDistributionType.Email,
                    Value = p.Address,
                    Name = p.Name
                }))
                : new List<EmailDistributionTypeViewModel>();

            FilterCurrentlySelectedFromLoadedItems(current, EmailDistributionType.Email);
        }

        private async Task LoadDistributionLists(List<EmailDistributionTypeViewModel> current)
        {
            Title = "Select Distribution List";

            var lists = await _distributionListService.GetAll();

            _emailDistributionTypesMaster = lists != null && lists.Any()
                ? new List<EmailDistributionTypeViewModel>(lists.Select(p => new EmailDistributionTypeViewModel
                {
                    Id = p.Id,
                    LocalId = p.LocalId,
                    Type = EmailDistributionType.DistributionList,
                    Name = p.Name
                }))
                : new List<EmailDistributionTypeViewModel>();

            FilterCurrentlySelectedFromLoadedItems(current, EmailDistributionType.DistributionList);
        }

        private async Task LoadProjects(List<EmailDistributionTypeViewModel> current)
        {
            Title = "Select Projects";

            var projects = await _projectService.GetProjects();
            // Keeps only projects whose Id appears in App.AssignedProjects.
            projects = projects.Where(p => App.AssignedProjects.Contains(p.Id)).ToList();

            _emailDistributionTypesMaster = projects != null && projects.Any()
                ? new List<EmailDistributionTypeViewModel>(projects.Select(p => new EmailDistributionTypeViewModel
                {
                    Id = p.Id,
                    LocalId = p.LocalId,
                    Type = EmailDistributionType.Project,
                    Name = p.Name
                }))
                : new List<EmailDistributionTypeViewModel>();

            FilterCurrentlySelectedFromLoadedItems(current, EmailDistributionType.Project);
        }

        /// <summary>
        /// Only the caller's rows of the given type are compared, and only by LocalId. Example:
        /// loaded LocalIds 1, 2 and 3 with a current email of LocalId 2 leave 1 and 3. Current rows
        /// of other types are ignored.
        /// </summary>
        private void FilterCurrentlySelectedFromLoadedItems(List<EmailDistributionTypeViewModel> current, EmailDistributionType type)
        {
            if (current != null
                && current.Where(p => p.Type == type).Any())
            {
                current = current.Where(p => p.Type == type).ToList();

                _emailDistributionTypesMaster = new List<EmailDistributionTypeViewModel>(
                    _emailDistributionTypesMaster.Where(p => !current.Select(q => q.LocalId).Contains(p.LocalId)));
            }

            // Sorting happens before the insert below, so the "Add New Email..." row stays first
            // rather than being sorted among the addresses.
            _emailDistributionTypesMaster = _emailDistributionTypesMaster.OrderBy(p => p.DisplayName).ToList();

            if (type == EmailDistributionType.Email)
            {
                _emailDistributionTypesMaster.Insert(0, new EmailDistributionTypeViewModel { Type = EmailDistributionType.NewEmail, Name = "Add New Email..." });
            }

            EmailDistributionTypes = _emailDistributionTypesMaster != null && _emailDistributionTypesMaster.Any()
                ? new ObservableCollection<EmailDistributionTypeViewModel>(_emailDistributionTypesMaster)
                : new ObservableCollection<EmailDistributionTypeViewModel>();
        }

        #endregion

        #region - Methods -

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            IsBusy = true;

            // A missing or unrecognised Type loads nothing, leaving the master empty and the shown
            // collection unset.
            if (parameters.TryGetValue("Type", out string type))
            {
                // "Current" is optional. When it is absent, current is null and no loaded row is
                // filtered out.
                parameters.TryGetValue("Current", out List<EmailDistributionTypeViewModel> current);

                switch (type)
                {
                    case "DistributionList":

                        await LoadDistributionLists(current);
                        break;

                    case "Email":

                        await LoadEmails(current);
                        break;

                    case "Project":

                        await LoadProjects(current);
                        break;

                    default:
                        break;
                }
            }

            IsBusy = false;
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            // SearchTypes assigns EmailDistributionTypes, so each change to Search also triggers
            // the overlay recomputation through the first case.
            switch (args.PropertyName)
            {
                case nameof(EmailDistributionTypes):

                    UpdateOverlayDisplay();
                    break;
                case nameof(Search):

                    SearchTypes();
                    break;
                default:
                    break;
            }
        }

        private void SearchTypes()
        {
            if (string.IsNullOrWhiteSpace(Search))
            {
                // Before the lists load, the master list is still empty.
                EmailDistributionTypes = new ObservableCollection<EmailDistributionTypeViewModel>(_emailDistributionTypesMaster);
                return;
            }

            // Matching is a case-insensitive substring test on DisplayName. Example: the search
            // "team" keeps a row shown as "Site Team". Rows that do not match stay in the master
            // with their Selected state.
            EmailDistributionTypes = new ObservableCollection<EmailDistributionTypeViewModel>(_emailDistributionTypesMaster.Where(p => p.DisplayName.ToLower().Contains(Search.ToLower())));
        }

        /// <summary>
        /// The overlay shows when the current, possibly filtered, collection is null or empty. A
        /// search that matches nothing therefore shows it too.
        /// </summary>
        private void UpdateOverlayDisplay() => ShowOverlay = EmailDistributionTypes == null || !EmailDistributionTypes.Any();
    }

    #endregion
}
