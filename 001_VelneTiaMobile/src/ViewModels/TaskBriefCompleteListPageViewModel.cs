/*
 * Lists the employee signatures recorded against one task brief, deletes a selected signature
 * after a yes/no prompt, and navigates to pages for adding a signature or marking the brief
 * completed. The brief id arrives as a navigation parameter in OnNavigatedTo and is kept in
 * TaskBriefId. It is then passed to the signature query and to both target pages. Each reload
 * replaces the whole EmployeeSignatures collection, and the PropertyChanged override reacts by
 * recomputing ShowOverlay, so the overlay follows whether the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;

namespace VelneTia.Mobile.ViewModels
{
    public class TaskBriefCompleteListPageViewModel : ViewModelBase
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly IEmployeeService _employeeService;
        private readonly IEmployeeSignatureService _employeeSignatureService;
        private readonly ITaskBriefService _taskBriefService;

        /// <summary>
        /// Stays zero until OnNavigatedTo receives a "TaskBriefId" parameter; refresh, Add and
        /// Complete all use whatever value it holds at that moment.
        /// </summary>
        public int TaskBriefId { get; set; }

        private ObservableCollection<EmployeeSignature> _employeeSignatures;
        public ObservableCollection<EmployeeSignature> EmployeeSignatures
        {
            get { return _employeeSignatures; }
            set { SetProperty(ref _employeeSignatures, value); }
        }

        private bool _showOverlay;
        /// <summary>
        /// True when the signature list is null or has no items; it is set only through
        /// UpdateOverlayDisplay.
        /// </summary>
        public bool ShowOverlay
        {
            get { return _showOverlay; }
            set { SetProperty(ref _showOverlay, value); }
        }

        public DelegateCommand<object> EmployeeSignatureSelectedCommand { get; }
        public DelegateCommand RefreshEmployeeSignaturesCommand { get; }
        public DelegateCommand AddCommand { get; }
        public DelegateCommand CompleteCommand { get; }

        public TaskBriefCompleteListPageViewModel(INavigationService navigationService,
                                                   IEventAggregator eventAggregator,
                                                   ITaskBriefService taskBriefService,
                                                   IPageDialogService pageDialogService,
                                                   IEmployeeService employeeService,
                                                   IEmployeeSignatureService employeeSignatureService) : base(navigationService, eventAggregator)
        {
            Title = "Briefing Complete List";
            _pageDialogService = pageDialogService;
            _employeeSignatureService = employeeSignatureService;
            _taskBriefService = taskBriefService;

            EmployeeSignatureSelectedCommand = new DelegateCommand<object>(EmployeeSignatureSelected);
            RefreshEmployeeSignaturesCommand = new DelegateCommand(RefreshEmployeeSignatures, CanExecute);
            AddCommand = new DelegateCommand(Add, CanExecute);
            CompleteCommand = new DelegateCommand(Complete, CanExecute);
        }

        /// <summary>
        /// Selecting a row is treated as a delete request, and any item that is not an
        /// EmployeeSignature is ignored.
        /// </summary>
        private async void EmployeeSignatureSelected(object item)
        {
            if (!(item is EmployeeSignature employeeSignature) || !CanExecute())
                return;

            IsBusy = true;
            if (await _pageDialogService.DisplayAlertAsync("Delete", "Do you wish to delete this employee signature?", "Yes", "No"))
            {
                await _employeeSignatureService.DeleteEmployeeSignature(employeeSignature);
                // After a confirmed deletion the whole list is fetched again instead of the item
                // being removed locally.
                RefreshEmployeeSignatures();
            }
            IsBusy = false;
        }

        private async void Add()
        {
            IsBusy = true;
            var parameters = new NavigationParameters();
            // This key must match the one OnNavigatedTo reads, since the target pages are given
            // the brief id the same way.
            parameters.Add("TaskBriefId", TaskBriefId);
            await _navigationService.NavigateAsync("TaskBriefComplete", parameters);
            IsBusy = false;
        }

        private async void Complete()
        {
            IsBusy = true;
            var parameters = new NavigationParameters();
            parameters.Add("TaskBriefId", TaskBriefId);
            await _navigationService.NavigateAsync("CompletedBy", parameters);
            IsBusy = false;
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Without an int "TaskBriefId" parameter, the previous id and list are kept and no
            // reload happens.
            if (!parameters.TryGetValue("TaskBriefId", out int taskBriefId))
                return;

            TaskBriefId = taskBriefId;
            RefreshEmployeeSignatures();
        }

        private async void RefreshEmployeeSignatures()
        {
            IsBusy = true;
            var employeeSignatures = await _employeeSignatureService.GetEmployeeSignaturesBySignableBriefId(TaskBriefId);
            // A new collection is assigned instead of filling the old one, so SetProperty raises a
            // change for EmployeeSignatures and the overlay is recomputed.
            EmployeeSignatures = new ObservableCollection<EmployeeSignature>(employeeSignatures);
            IsBusy = false;
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            // Only replacing the whole collection reaches here; adding or removing items in the
            // existing collection raises CollectionChanged, not this event, so the overlay would
            // not update.
            if (args.PropertyName == nameof(EmployeeSignatures))
            {
                UpdateOverlayDisplay();
            }
        }

        private void UpdateOverlayDisplay()
        {
            ShowOverlay = EmployeeSignatures == null || !EmployeeSignatures.Any();
        }
    }
}
