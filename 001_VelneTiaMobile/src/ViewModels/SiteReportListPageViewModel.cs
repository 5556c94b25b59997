/*
 * Shows the site reports of the current project and turns list actions into service calls or page
 * navigation. LoadSiteReports reads every stored report, keeps those whose ProjectId matches
 * App.ProjectId, and copies each into a SiteReportViewModel row. It runs on every arrival at the
 * page, on refresh and after a delete, replacing SiteReports as a whole each time. Selecting a row
 * looks up the stored SiteReport by the row's LocalId and opens the "SiteReport" page with it. Add
 * saves a new report first and then opens that same page. Email opens the "Emails" page with an
 * EmailFormViewModel that carries the row's LocalId.
 */
using System;
using VelneTia.Mobile.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System.Collections.Generic;
using System.Linq;
using VelneTia.Mobile.Services;
using Prism.Services;
using VelneTia.Mobile.Enums;

namespace VelneTia.Mobile.ViewModels
{
    public class SiteReportListPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Each load assigns a new list rather than changing this one, so SetProperty raises a
        /// single change for the whole collection.
        /// </summary>
        private List<SiteReportViewModel> _siteReports;
        private ISiteReportService _siteReportService { get; }
        private IPageDialogService _pageDialogService { get; }

        public List<SiteReportViewModel> SiteReports
        {
            get { return _siteReports; }
            set { SetProperty(ref _siteReports, value); }
        }

        public DelegateCommand RefreshSiteReportsCommand { get; }
        public DelegateCommand<object> SiteReportSelectedCommand { get; }
        public DelegateCommand AddCommand { get; }
        public DelegateCommand<object> DeleteSiteReportCommand { get; }
        public DelegateCommand<object> SiteReportEmailCommand { get; }

        public SiteReportListPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, ISiteReportService siteReportService, IPageDialogService pageDialogService) 
            : base(navigationService, eventAggregator)
        {
            Title = "Site Reports";
            _siteReportService = siteReportService;
            _pageDialogService = pageDialogService;

            // Refresh and Add use CanExecute as the command predicate. The object-parameter
            // commands call CanExecute inside their handlers after casting the item.
            RefreshSiteReportsCommand = new DelegateCommand(RefreshSiteReports, CanExecute);
            SiteReportSelectedCommand = new DelegateCommand<object>(SiteReportSelected);
            AddCommand = new DelegateCommand(Add, CanExecute);
            DeleteSiteReportCommand = new DelegateCommand<object>(DeleteSiteReport);
            SiteReportEmailCommand = new DelegateCommand<object>(SiteReportEmail);
        }

        /// <summary>
        /// Rows are view models rather than stored records, so the handler finds the stored report
        /// by LocalId before deleting it, then reloads the list.
        /// </summary>
        private async void DeleteSiteReport(object item)
        {
            var viewModel = item as SiteReportViewModel;

            if (viewModel == null || CanExecute() == false)
            {
                return;
            }

            // Returns without changing anything when the user answers "No".
            if (await _pageDialogService.DisplayAlertAsync("Delete", "Are you sure you wish to delete this report?", "Yes", "No") == false)
            {
                return;
            }

            IsBusy = true;

            var localInstance = await _siteReportService.GetSiteReport(viewModel.LocalId);
            await _siteReportService.DeleteSiteReport(localInstance);
            // Rebuilding SiteReports after the delete takes the removed row off the screen.
            await LoadSiteReports();

            IsBusy = false;
        }

        private async void SiteReportEmail(object item)
        {
            var model = item as SiteReportViewModel;

            if (model == null || CanExecute() == false)
            {
                return;
            }

            IsBusy = true;

            await EmailSiteReportInstance(model.LocalId);

            IsBusy = false;
        }

        private async void RefreshSiteReports()
        {
            await LoadSiteReports();
        }

        private async void Add()
        {
            // The new report is saved before navigating, with App.ProjectId and App.RoleId as
            // project and type and a fresh Guid as MobileReference. The model the service returns,
            // not the one built here, goes to the report page.
            var model = await _siteReportService.UpdateSiteReport(new SiteReport()
            {
                ProjectId = App.ProjectId,
                Date = DateTime.Now,
                Type = App.RoleId,
                MobileReference = Guid.NewGuid()
            });

            await LoadSiteReport(model);
        }

        /// <summary>
        /// Filtering happens on the device after the full read. For example, if the service returns
        /// reports for projects 3 and 7 and App.ProjectId is 3, only the project-3 reports become
        /// rows.
        /// </summary>
        private async System.Threading.Tasks.Task LoadSiteReports()
        {
            IsBusy = true;

            var result = await _siteReportService.GetSiteReports();

            SiteReports = result.Where(p => p.ProjectId == App.ProjectId).Select(p => new SiteReportViewModel
            {
                LocalId = p.LocalId,
                Date = p.Date,
                MobileReference = p.MobileReference,
                Name = p.Name,
                ProjectId = p.ProjectId,
                Reference = p.Reference,
                Signature = p.Signature,
                Type = p.Type,
                Published = p.Published
            }).ToList();

            IsBusy = false;
        }

        /// <summary>
        /// The stored SiteReport is fetched so that the report page receives the full model and not
        /// the list row.
        /// </summary>
        private async void SiteReportSelected(object item)
        {
            var viewModel = item as SiteReportViewModel;

            if (viewModel == null || CanExecute() == false)
            {
                return;
            }

            IsBusy = true;

            var siteReport = await _siteReportService.GetSiteReport(viewModel.LocalId);
            await LoadSiteReport(siteReport);

            IsBusy = false;
        }

        /// <summary>
        /// The email page receives one "FormType" parameter that bundles the id with
        /// EmailFormType.SiteReport.
        /// </summary>
        private async System.Threading.Tasks.Task EmailSiteReportInstance(int id)
        {
            var parameters = new NavigationParameters
            {
                {"FormType", new EmailFormViewModel{ Id = id, Type = EmailFormType.SiteReport }}
            };

            await _navigationService.NavigateAsync("Emails", parameters);
        }

        private async System.Threading.Tasks.Task LoadSiteReport(SiteReport siteReport)
        {
            var navigationParameters = new NavigationParameters
            {
                {     "SiteReport", siteReport}
            };

            await _navigationService.NavigateAsync("SiteReport", navigationParameters);
        }

        /// <summary>
        /// Prism also calls this when returning from a later page, so reports added or changed
        /// there appear once the reload finishes.
        /// </summary>
        public async override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await LoadSiteReports();
        }
    }
}
