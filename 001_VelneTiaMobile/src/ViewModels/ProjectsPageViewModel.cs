/*
 * Lists the projects the user is assigned to and lets them choose the active one. LoadProjects
 * runs on each navigation to the page and from the refresh command. It fetches all projects, keeps
 * those whose Id is in App.AssignedProjects, wraps each as a MobileProjectViewModel and marks the
 * one matching App.ProjectId as selected. ProjectSelected moves the selection, stores the
 * project's Id and Name on App, publishes ProjectUpdatedEvent and then saves the choice through
 * the user service.
 */
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System.Collections.ObjectModel;
using Xamarin.Forms.Internals;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    public class ProjectsPageViewModel : ViewModelBase
    {
        private IProjectService _projectService { get; }
        private IPageDialogService _pageDialogService { get; }
        private IUserService _userService { get; }


        private ObservableCollection<MobileProjectViewModel> _projects;
        public ObservableCollection<MobileProjectViewModel> Projects
        {
            get { return _projects; }
            set
            {
                SetProperty(ref _projects, value);
            }
        }

        public DelegateCommand RefreshProjectsCommand { get; }
        public DelegateCommand<object> ProjectSelectedCommand { get; }

        public ProjectsPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IProjectService projectService,
            IPageDialogService pageDialogService,
            IUserService userService) :
            base(navigationService, eventAggregator)
        {
            Title = "Current Project";
            _projectService = projectService;
            _pageDialogService = pageDialogService;
            _userService = userService;
            RefreshProjectsCommand = new DelegateCommand(RefreshProjects, CanExecute);
            ProjectSelectedCommand = new DelegateCommand<object>(ProjectSelected);
        }

        private async void RefreshProjects()
        {
            await LoadProjects();
        }

        private async Task LoadProjects()
        {
            IsBusy = true;
            var projects = await _projectService.GetProjects();
            // Only projects listed in App.AssignedProjects are kept, e.g. fetched Ids 1, 2 and 3
            // with assigned Ids 1 and 3 leave two projects.
            projects = projects.Where(p => App.AssignedProjects.Contains(p.Id)).ToList();
            // An empty result still gives an empty collection rather than null, so Projects can be
            // searched below and iterated in ProjectSelected.
            Projects = projects != null && projects.Any()
                ? new ObservableCollection<MobileProjectViewModel>(projects.Select(p => new MobileProjectViewModel
                {
                    Id = p.Id,
                    Name = p.Name
                }).ToList())
                : new ObservableCollection<MobileProjectViewModel>();

            // If App.ProjectId matches none of the listed projects, nothing is marked selected.
            var selectedProject = Projects.FirstOrDefault(p => p.Id == App.ProjectId);
            if (selectedProject != null)
            {
                selectedProject.Selected = true;
            }

            IsBusy = false;
        }

        private async void ProjectSelected(object item)
        {
            MobileProjectViewModel project = item as MobileProjectViewModel;
            {
                // Taps are ignored when the item is not a project, when CanExecute is false, or
                // when the project is already the active one.
                if (project == null || !CanExecute())
                {
                    return;
                }

                if (App.ProjectId == project.Id)
                {
                    return;
                }
            }

            IsBusy = true;
            // Every flag is cleared first so that only the tapped project ends up selected.
            Projects.ForEach(p => p.Selected = false);

            project.Selected = true;
            App.ProjectId = project.Id;
            App.ProjectName = project.Name;

            // The event goes out before the user's project is saved, so subscribers already see
            // the new App.ProjectId while UpdateUserProject is still running.
            _eventAggregator.GetEvent<ProjectUpdatedEvent>().Publish();
            await _userService.UpdateUserProject(project.Id);

            IsBusy = false;
        }

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await LoadProjects();
        }
    }
}
