/*
 * Lists the site forms assigned to the current project and creates a new form instance from the
 * one the user picks. Each arrival at the page reloads the forms through the site form service,
 * keeps those for App.ProjectId sorted by name, and resets the searched list to the full list. The
 * search runs only when SearchCommand executes, not on each keystroke. Picking a form saves a
 * fresh instance and moves to the instance page, passing on the saved instance the service
 * returns.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    public class AddSiteFormPageViewModel : ViewModelBase
    {
        private IPageDialogService _pageDialogService { get; }
        private ISiteFormService _siteFormService { get; }

        #region Fields
        private List<SiteForm> _siteForms;
        private List<SiteForm> _siteFormsSearched;
        private string _search;
        #endregion

        #region Properties
        /// <summary>
        /// Full project-filtered list; SiteFormsSearched is either this same list or a filtered
        /// copy of it.
        /// </summary>
        public List<SiteForm> SiteForms
        {
            get => _siteForms;
            set => SetProperty(ref _siteForms, value);
        }
        public List<SiteForm> SiteFormsSearched
        {
            get => _siteFormsSearched;
            set => SetProperty(ref _siteFormsSearched, value);
        }
        public string Search
        {
            get => _search;
            set => SetProperty(ref _search, value);
        }
        #endregion

        #region Commands
        public DelegateCommand RefreshSiteFormsCommand { get; }
        public DelegateCommand<object> SiteFormSelectedCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand SearchCommand { get; }

        #endregion
        public AddSiteFormPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            ISiteFormService siteFormService) 
        : base(navigationService, eventAggregator)
        {
            Title = "Add Site Form";

            _siteFormService = siteFormService;
            _pageDialogService = pageDialogService;
            RefreshSiteFormsCommand = new DelegateCommand(RefreshSiteForms, CanExecute);
            SiteFormSelectedCommand = new DelegateCommand<object>(SiteFormSelected);
            BackCommand = new DelegateCommand(Back, CanExecute);
            SearchCommand = new DelegateCommand(SearchForms, CanExecute);
        }

        private async void RefreshSiteForms()
        {
            await LoadSiteForms();
        }

        private async void Back()
        {
            await _navigationService.GoBackAsync();
        }

        private void SearchForms()
        {
            // Case-insensitive substring match on Name, so "fire" keeps "Fire Safety Check"; blank
            // or whitespace-only text falls through and restores the full list.
            if(!string.IsNullOrWhiteSpace(Search))
            {
                SiteFormsSearched = SiteForms.Where(p => p.Name.ToLower().Contains(Search.ToLower())).ToList();
                return;
            }

            SiteFormsSearched = SiteForms;
        }


        private async Task LoadSiteForms()
        {
            IsBusy = true;

            var siteForms = await _siteFormService.GetSiteForms();
            // Keeps only forms whose AssignedProjectIds include the current project.
            SiteForms = siteForms.Where(p => p.AssignedProjectIds.Contains(App.ProjectId))
                .OrderBy(p => p.Name).ToList();
            SiteFormsSearched = SiteForms;

            IsBusy = false;
        }

        private async void SiteFormSelected(object item)
        {
            var siteForm = item as SiteForm;
            if(siteForm is null || !CanExecute())
                return;

            IsBusy = true;

            // The new instance gets a fresh GUID as its mobile id and the UTC time of creation;
            // its name comes from VersionName, not Name.
            var siteFormInstance = new SiteFormInstance
            {
                FormId = siteForm.Id,
                DateAdded = DateTime.UtcNow,
                FormName = siteForm.VersionName,
                MobileFormId = Guid.NewGuid(),
                ProjectId = App.ProjectId,
            };

            // The instance returned by the service, not the local one, is what the next page
            // receives.
            var returnedSiteFormInstance = await _siteFormService.AddSiteFormInstance(siteFormInstance);
            var parameters = new NavigationParameters();
            parameters.Add("SiteFormInstance", returnedSiteFormInstance);
            
            // The "../" prefix makes Prism remove this page from the stack while navigating, so
            // going back from the instance page skips the form list.
            await _navigationService.NavigateAsync("../SiteFormInstance", parameters);
            IsBusy = false;
        }

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await LoadSiteForms();
        }

    }
}
