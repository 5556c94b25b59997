/*
 * Lists the resources of one site report, opens the single-resource page to add or edit one, and
 * deletes one after confirmation. OnNavigatedTo captures the "SiteReport" parameter on the first
 * visit and reloads the list on every visit. Returning from the resource page therefore shows its
 * changes. Add passes only the report to "SiteReportResource", while selecting a resource also
 * passes the resource.
 */
using System.Collections.Generic;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    public class SiteReportResourcesPageViewModel : ViewModelBase
    {
        #region BackingVariables

        SiteReport _siteReport;
        bool _published;
        /// <summary>
        /// A List sends no item notifications, so the view updates only when the Resources property
        /// is assigned.
        /// </summary>
        List<SiteReportResource> _resources;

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

        public List<SiteReportResource> Resources
        {
            get { return _resources; }
            set { SetProperty(ref _resources, value); }
        }

        #endregion

        #region Commands

        public DelegateCommand RefreshResourcesCommand { get; }
        public DelegateCommand<object> ResourceSelectedCommand { get; }
        public DelegateCommand AddCommand { get; }
        public DelegateCommand<object> DeleteResourceCommand { get; }

        #endregion

        #region Constructor

        public SiteReportResourcesPageViewModel(INavigationService navigationService, 
                                                 IEventAggregator eventAggregator,
                                                 ISiteReportService siteReportService,
                                                 IPageDialogService pageDialogService) : base(navigationService, eventAggregator)
        {
            Title = "Resources";
            _siteReportService = siteReportService;
            _pageDialogService = pageDialogService;
            RefreshResourcesCommand = new DelegateCommand(RefreshResources, CanExecute);
            // The two object-parameter commands have no can-execute delegate; their handlers call
            // CanExecute themselves.
            ResourceSelectedCommand = new DelegateCommand<object>(ResourceSelected);
            AddCommand = new DelegateCommand(Add, CanExecute);
            DeleteResourceCommand = new DelegateCommand<object>(DeleteResource);
        }    

        #endregion

        #region Private Methods
        async void DeleteResource(object item)
        {
            var resource = item as SiteReportResource;

            // A null or non-resource item is ignored, as is a tap while CanExecute returns false.
            if (resource == null || !CanExecute()) return;

            var answer = await _pageDialogService.DisplayAlertAsync("Delete", "Are you sure you wish to delete this resource?", "Yes", "No");

            if (!answer) return;

            IsBusy = true;
            await _siteReportService.DeleteSiteReportResource(resource);
            // Reloads after the delete so the list matches what the service now returns.
            await LoadResources();
            IsBusy = false;
        }

        async void RefreshResources()
        {
            await LoadResources();
        }

        async void Add()
        {
            IsBusy = true;
            var parameters = new NavigationParameters
            {
                { "SiteReport", _siteReport }
            };

            await _navigationService.NavigateAsync("SiteReportResource", parameters);
            IsBusy = false;
        }

        async Task LoadResources()
        {
            IsBusy = true;
            Resources = await _siteReportService.GetSiteReportResources(_siteReport.LocalId);
            IsBusy = false;
        }

        async void ResourceSelected(object item)
        {
            // The pattern match tests the item's type and binds it to resource in a single step.
            if (!(item is SiteReportResource resource) || !CanExecute()) return;
            IsBusy = true;
            await LoadResource(resource);
            IsBusy = false;
        }

        async Task LoadResource(SiteReportResource resource)
        {
            var parameters = new NavigationParameters
            {
                { "SiteReport", _siteReport },
                { "Resource", resource }
            };

            await _navigationService.NavigateAsync("SiteReportResource", parameters);
        }

        #endregion
        #region Overrides

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            IsBusy = true;

            // Only the first visit takes the report from the parameters; later arrivals reuse the
            // stored one.
            if (_siteReport == null)
            {
                if (parameters.TryGetValue<SiteReport>("SiteReport", out var siteReport))
                {
                    _siteReport = siteReport;
                    Published = siteReport.Complete;

                    if (Published)
                    {
                        Title = "Resources (Readonly)";
                    }
                }
                else
                {
                    // With no report there is nothing to load, so the method returns before
                    // LoadResources.
                    return;
                }
            }
           
            // Runs on every arrival, including returns from the resource page after an add or
            // edit.
            await LoadResources();
            IsBusy = false;
        }

        #endregion
    }
}
