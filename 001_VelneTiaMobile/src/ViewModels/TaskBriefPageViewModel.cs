/*
 * Shows one task brief document and tracks whether its briefing has been started. OnNavigatedTo
 * takes the TaskBriefViewModel passed as "TaskBrief". InitialiseTaskBrief then loads the document,
 * from the local document store when it is marked downloaded and from the API otherwise, writes it
 * to local storage under a PDF file name, and offers to continue or discard an existing briefing
 * record. Start writes that record, Complete moves on to signature capture, and Cancel deletes the
 * record and goes back.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    public class TaskBriefPageViewModel : ViewModelBase
    {
        private ITaskBriefService _taskBriefService { get; }

        private ITaskBriefApiDocumentService _taskBriefApiDocumentService { get; }

        private ILocalStorage _localStorage { get; }

        private IPageDialogService _pageDialogService { get; }

        private IEmployeeSignatureService _employeeSignatureService { get; }

        private int _taskBriefId;
        public int TaskBriefId
        {
            get => _taskBriefId;
            set => SetProperty(ref _taskBriefId, value);
        }

        private string _fileName;
        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }

        /// <summary>
        /// True once a briefing record exists for this brief, either from Start or from choosing
        /// Continue.
        /// </summary>
        private bool _started = false;
        public bool Started
        {
            get => _started;
            set => SetProperty(ref _started, value);
        }

        public DelegateCommand StartCommand { get; }

        public DelegateCommand CompleteCommand { get; }

        public DelegateCommand CancelCommand { get; }

        public TaskBriefPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            ITaskBriefService taskBriefService,
            ILocalStorage localStorage,
            IPageDialogService pageDialogService,
            IEmployeeSignatureService employeeSignatureService,
            ITaskBriefApiDocumentService taskBriefApiDocumentService)
            : base(navigationService, eventAggregator)
        {
            _taskBriefService = taskBriefService;
            _localStorage = localStorage;
            _pageDialogService = pageDialogService;
            _taskBriefApiDocumentService = taskBriefApiDocumentService;
            _employeeSignatureService = employeeSignatureService;

            StartCommand = new DelegateCommand(Start, CanExecute);
            CompleteCommand = new DelegateCommand(Complete, CanExecute);
            CancelCommand = new DelegateCommand(Cancel, CanExecute);
        }

        private async void Start()
        {
            IsBusy = true;

            Started = true;

            // The record carries only the id and the local start time.
            TaskBrief taskBrief = new TaskBrief
            {
                Id = TaskBriefId,
                Start = DateTime.Now
            };

            await _taskBriefService.UpdateTaskBrief(taskBrief);

            IsBusy = false;
        }

        private async void Complete()
        {
            IsBusy = true;

            // The dialog returns true for the first button, here Yes.
            if (await _pageDialogService.DisplayAlertAsync($"Complete", "Do you wish to complete this briefing?", "Yes", "No"))
            {
                // The record is read back for its id, which is passed to the next page and used
                // for the signature lookup below.
                TaskBrief taskBrief = await _taskBriefService.GetTaskBriefByTaskBriefId(TaskBriefId);

                var navParams = new NavigationParameters
                {
                    { "TaskBriefId", taskBrief.Id }
                };

                // check whether to go to TaskBriefComplete or TaskBriefCompleteList
                var employeeSignatures = await _employeeSignatureService.GetEmployeeSignaturesBySignableBriefId(taskBrief.Id);
                // With no signatures yet, go straight to capturing one; otherwise open the list of
                // signatures already taken.
                if (employeeSignatures == null || !employeeSignatures.Any())
                {
                    await _navigationService.NavigateAsync("TaskBriefComplete", navParams);
                }
                else
                {
                    await _navigationService.NavigateAsync("TaskBriefCompleteList", navParams);
                }
            }

            IsBusy = false;
        }

        private async void Cancel()
        {
            IsBusy = true;

            if (await _pageDialogService.DisplayAlertAsync($"Cancel", "Do you wish to cancel this briefing?", "Yes", "No"))
            {
                // Removes the briefing record for this brief before leaving the page.
                await _taskBriefService.DeleteTaskBrief(TaskBriefId);

                await _navigationService.GoBackAsync();
            }

            IsBusy = false;
        }

        private async Task InitialiseTaskBrief(TaskBriefViewModel taskBrief)
        {
            IsBusy = true;

            // Reset first so a brief opened earlier on this view model does not stay marked as
            // started.
            Started = false;
            TaskBriefId = taskBrief.Id;

            // first retrieve the task brief file - either from the api or from local database if already downloaded

            byte[] data = new byte[0];
            // A downloaded brief with no stored document leaves data as the empty array, which is
            // still saved.
            if (taskBrief.Downloaded)
            {
                var taskBriefApiDocument = await _taskBriefApiDocumentService.GetByTaskBriefId(taskBrief.Id);
                if (taskBriefApiDocument != null) {
                    data = taskBriefApiDocument.Document;
                }
            }
            else
            {
                data = await _taskBriefService.GetTaskBriefDataFromApi(taskBrief.Id);
            }

            // Only spaces become hyphens; for example, "Site Safety Brief" gives
            // "site-safety-brief.pdf".
            FileName = $"{taskBrief.FileName.ToLower().Replace(' ', '-')}.pdf";

            // save to local storage
            _localStorage.Save(FileName, data);

            // see if task brief record for this task brief id already exists
            await CheckExistingTaskBrief();

            IsBusy = false;
        }

        /// <summary>
        /// An existing record means the briefing was started earlier. The first button, Continue,
        /// marks it started; New Briefing deletes the record so Start can begin again.
        /// </summary>
        private async Task CheckExistingTaskBrief()
        {
            TaskBrief taskBrief = await _taskBriefService.GetTaskBriefByTaskBriefId(TaskBriefId);

            if (taskBrief != null)
            {
                if (await _pageDialogService.DisplayAlertAsync($"Continue", "Do you wish to continue the briefing?", "Continue", "New Briefing"))
                {
                    Started = true;
                }
                else
                {
                    await _taskBriefService.DeleteTaskBrief(TaskBriefId);
                }
            }
        }

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Without a TaskBriefViewModel parameter, the title and document are left as they are.
            if (!parameters.TryGetValue("TaskBrief", out TaskBriefViewModel taskBrief))
            {
                return;
            }

            Title = taskBrief.FileName;

            await InitialiseTaskBrief(taskBrief);
        }
    }
}
