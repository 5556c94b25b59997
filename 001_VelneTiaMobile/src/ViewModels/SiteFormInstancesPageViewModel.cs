using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Enums;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    /// <summary>
    /// Lists the site form instances of the current project and opens, adds, deletes or emails
    /// them; each row is a SiteFormInstanceViewModel copied from a stored SiteFormInstance.
    /// </summary>
    public class SiteFormInstancesPageViewModel : ViewModelBase
    {
        private List<SiteFormInstanceViewModel> _siteFormInstances;
        private ISiteFormService _siteFormService { get; }
        private IPageDialogService _pageDialogService { get; }

        public List<SiteFormInstanceViewModel> SiteFormInstances
        {
            get { return _siteFormInstances; }
            set { SetProperty(ref _siteFormInstances, value); }
        }

        public DelegateCommand RefreshSiteFormInstancesCommand { get; }
        public DelegateCommand<object> SiteFormInstanceSelectedCommand { get; }
        public DelegateCommand AddCommand { get; }
        public DelegateCommand<object> DeleteSiteFormInstanceCommand { get; }
        public DelegateCommand<object> SiteFormInstanceEmailCommand { get; }

        public SiteFormInstancesPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, ISiteFormService siteFormService, IPageDialogService pageDialogService)
            : base(navigationService, eventAggregator)
        {
            Title = "Site Forms";
            _siteFormService = siteFormService;
            _pageDialogService = pageDialogService;

            RefreshSiteFormInstancesCommand = new DelegateCommand(RefreshSiteFormInstances, CanExecute);
            SiteFormInstanceSelectedCommand = new DelegateCommand<object>(SiteFormInstanceSelected);
            AddCommand = new DelegateCommand(Add, CanExecute);
            DeleteSiteFormInstanceCommand = new DelegateCommand<object>(DeleteSiteFormInstance);
            SiteFormInstanceEmailCommand = new DelegateCommand<object>(SiteFormInstanceEmail);
        }

        /// <summary>
        /// Re-reads the stored instance by LocalId before deleting, because the row is a
        /// projection; the service removes its answers and signatures with it.
        /// </summary>
        private async void DeleteSiteFormInstance(object item)
        {
            var viewModel = item as SiteFormInstanceViewModel;

            if (viewModel == null || CanExecute() == false)
            {
                return;
            }

            if (await _pageDialogService.DisplayAlertAsync("Delete", "Are you sure you wish to delete this form?", "Yes", "No") == false)
            {
                return;
            }

            IsBusy = true;

            var localInstance = await _siteFormService.GetSiteFormInstance(viewModel.LocalId);
            if (localInstance != null)
            {
                await _siteFormService.DeleteSiteFormInstance(localInstance);
            }
            await LoadSiteFormInstances();

            IsBusy = false;
        }

        /// <summary>
        /// Opens the email form for the instance; only its LocalId and the SiteForm form type are
        /// passed on.
        /// </summary>
        private async void SiteFormInstanceEmail(object item)
        {
            var model = item as SiteFormInstanceViewModel;

            if (model == null || CanExecute() == false)
            {
                return;
            }

            IsBusy = true;

            var parameters = new NavigationParameters
            {
                {"FormType", new EmailFormViewModel{ Id = model.LocalId, Type = EmailFormType.SiteForm }}
            };

            await _navigationService.NavigateAsync("Emails", parameters);

            IsBusy = false;
        }

        private async void RefreshSiteFormInstances()
        {
            await LoadSiteFormInstances();
        }

        /// <summary>
        /// The add page creates the instance from the picked form and replaces itself with it.
        /// </summary>
        private async void Add()
        {
            IsBusy = true;

            await _navigationService.NavigateAsync("AddSiteForm");

            IsBusy = false;
        }

        /// <summary>
        /// Only instances of App.ProjectId are shown; the others stay stored but hidden.
        /// </summary>
        private async Task LoadSiteFormInstances()
        {
            IsBusy = true;

            var result = await _siteFormService.GetSiteFormInstances();

            SiteFormInstances = result.Where(p => p.ProjectId == App.ProjectId).Select(p => new SiteFormInstanceViewModel
            {
                LocalId = p.LocalId,
                Name = p.Name,
                Published = p.Published,
                Pending = p.Pending
            }).ToList();

            IsBusy = false;
        }

        /// <summary>
        /// Passes the stored instance, not the row, since the instance page reloads it by LocalId.
        /// </summary>
        private async void SiteFormInstanceSelected(object item)
        {
            var viewModel = item as SiteFormInstanceViewModel;

            if (viewModel == null || CanExecute() == false)
            {
                return;
            }

            IsBusy = true;

            var siteFormInstance = await _siteFormService.GetSiteFormInstance(viewModel.LocalId);
            var navigationParameters = new NavigationParameters
            {
                { "SiteFormInstance", siteFormInstance }
            };

            await _navigationService.NavigateAsync("SiteFormInstance", navigationParameters);

            IsBusy = false;
        }

        /// <summary>
        /// Reloads on every arrival, so instances added, submitted or deleted elsewhere show up.
        /// </summary>
        public async override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await LoadSiteFormInstances();
        }
    }
}
