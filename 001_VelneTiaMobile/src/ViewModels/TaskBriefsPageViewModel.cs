/*
 * Lists the task briefs for the current project by merging the API list with documents already
 * stored on the device, and lets the user open each brief, download it or remove its stored copy.
 * LoadTaskBriefs rebuilds the merged list each time the page is shown, and employees are synced
 * after it; the two steps run in order and each toggles IsBusy. Each row is a TaskBriefViewModel
 * whose Downloaded and Downloading flags raise change notifications, so the row updates in place,
 * while the list itself is replaced as a whole.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    public class TaskBriefsPageViewModel : ViewModelBase
    {
        private ITaskBriefService _taskBriefService { get; }

        private ITaskBriefApiDocumentService _taskBriefApiDocumentService { get; }

        private IEmployeeService _employeeService { get; }

        private List<TaskBriefViewModel> _taskBriefs;
        /// <summary>
        /// A plain List, so the UI sees changes only when the whole property is assigned, as
        /// LoadTaskBriefs does.
        /// </summary>
        public List<TaskBriefViewModel> TaskBriefs
        {
            get => _taskBriefs;
            set => SetProperty(ref _taskBriefs, value);
        }

        public DelegateCommand RefreshTaskBriefsCommand { get; }

        public DelegateCommand<object> TaskBriefSelectedCommand { get; }

        public DelegateCommand<object> TaskBriefDownloadCommand { get; }

        public DelegateCommand<object> TaskBriefDeleteDownloadCommand { get; }

        public TaskBriefsPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            ITaskBriefService taskBriefService,
            IEmployeeService employeeService, 
            ITaskBriefApiDocumentService taskBriefApiDocumentService)
            : base(navigationService, eventAggregator)
        {
            Title = "Briefings";

            _taskBriefService = taskBriefService;
            _employeeService = employeeService;
            _taskBriefApiDocumentService = taskBriefApiDocumentService;

            RefreshTaskBriefsCommand = new DelegateCommand(RefreshTaskBriefs, CanExecute);
            TaskBriefSelectedCommand = new DelegateCommand<object>(TaskBriefSelected);
            TaskBriefDownloadCommand = new DelegateCommand<object>(TaskBriefDownload);
            TaskBriefDeleteDownloadCommand = new DelegateCommand<object>(TaskBriefDeleteDownload);
        }

        private async void RefreshTaskBriefs()
        {
            await LoadTaskBriefs();
        }

        private async Task LoadTaskBriefs()
        {
            IsBusy = true;

            var apiTaskBriefs = await _taskBriefService.GetTaskBriefsFromApi(App.ProjectId);

            var localTaskBriefs = await _taskBriefApiDocumentService.GetTaskBriefs();
            // Stored documents from other projects are excluded before merging.
            localTaskBriefs = localTaskBriefs.Where(p => p.ProjectId == App.ProjectId).ToList();

            List<TaskBriefViewModel> combined = new List<TaskBriefViewModel>();

            // Worked case: API ids 1 and 2 with stored ids 2 and 3 give 1 not downloaded, 2
            // downloaded, and 3 downloaded with its name taken from the stored document.
            foreach (var apiTaskBrief in apiTaskBriefs)
            {
                TaskBriefViewModel combinedTaskBrief = new TaskBriefViewModel
                {
                    Id = apiTaskBrief.Id,
                    FileName = apiTaskBrief.FileName
                };

                if (localTaskBriefs.FirstOrDefault(p => p.Id == apiTaskBrief.Id) != null)
                {
                    combinedTaskBrief.Downloaded = true;
                }

                combined.Add(combinedTaskBrief);
            }

            foreach (var localTaskBrief in localTaskBriefs)
            {
                // could be downloaded but not been assigned to this project anymore

                if (!combined.Any(p => p.Id == localTaskBrief.Id))
                {
                    combined.Add(new TaskBriefViewModel
                    {
                        Downloaded = true,
                        FileName = localTaskBrief.Name,
                        Id = localTaskBrief.Id
                    });
                }
            }

            // Sorted by file name with the default string comparer, so the API order is not kept.
            TaskBriefs = combined.OrderBy(p => p.FileName).ToList();

            IsBusy = false;
        }

        private async void TaskBriefSelected(object item)
        {
            // This command was built without a can-execute check, so CanExecute is tested here and
            // a tap while it is false is ignored.
            if (!(item is TaskBriefViewModel taskBrief) || !CanExecute())
            {
                return;
            }

            IsBusy = true;

            var navParams = new NavigationParameters
            {
                { "TaskBrief", taskBrief }
            };

            // The whole row view model is passed, and TaskBriefPageViewModel reads it under the
            // same key.
            await _navigationService.NavigateAsync("TaskBrief", navParams);

            IsBusy = false;
        }

        private async void TaskBriefDownload(object item)
        {
            if (!(item is TaskBriefViewModel taskBrief) || !CanExecute())
            {
                return;
            }

            // An already stored brief is not fetched again.
            if (taskBrief.Downloaded)
            {
                return;
            }

            // Downloading stays true for the whole fetch and is cleared whether or not the
            // download succeeded.
            taskBrief.Downloading = true;

            var downloaded = await DownloadFile(taskBrief);

            taskBrief.Downloading = false;

            if (downloaded)
            {
                taskBrief.Downloaded = true;
            }
        }

        /// <summary>
        /// Returns false and stores nothing when the API gives an empty document. Otherwise it
        /// saves the document under the brief id and current project, which lets LoadTaskBriefs
        /// mark it downloaded next time.
        /// </summary>
        private async Task<bool> DownloadFile(TaskBriefViewModel taskBrief)
        {
            var data = await _taskBriefService.GetTaskBriefDataFromApi(taskBrief.Id);
            if (data.Length == 0)
            {
                return false;
            }

            await _taskBriefApiDocumentService.Update(new TaskBriefApiDocument
            {
                Id = taskBrief.Id,
                ProjectId = App.ProjectId,
                Document = data,
                Name = taskBrief.FileName
            });

            return true;
        }

        private async void TaskBriefDeleteDownload(object item)
        {
            if (!(item is TaskBriefViewModel taskBrief) || !CanExecute())
            {
                return;
            }

            // Only the stored copy is removed; the row stays until the next load, where it
            // disappears if the API no longer lists it.
            await _taskBriefApiDocumentService.DeleteTaskBrief(taskBrief.Id);

            taskBrief.Downloaded = false;
        }

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Employees are synced after the list is assigned, so the list appears before the sync
            // finishes.
            await LoadTaskBriefs();
            await SyncEmployees();
        }

        private async Task SyncEmployees()
        {
            IsBusy = true;

            await _employeeService.SyncEmployees();

            IsBusy = false;
        }
    }

    /// <summary>
    /// One row of the briefs list; it is also handed to TaskBriefPageViewModel, which reads Id,
    /// FileName and Downloaded.
    /// </summary>
    public class TaskBriefViewModel : BindableBase
    {
        private int _id;
        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        private string _fileName;
        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }

        private bool _downloaded = false;
        public bool Downloaded
        {
            get => _downloaded;
            set => SetProperty(ref _downloaded, value);
        }

        private bool _downloading = false;
        public bool Downloading
        {
            get => _downloading;
            set => SetProperty(ref _downloading, value);
        }
    }
}
