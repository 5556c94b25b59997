/*
 * Backs the side menu. It shows App.ProjectName, re-reads it whenever a ProjectUpdatedEvent is
 * published, and navigates to whatever page path NavigateCommand receives.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Services;
using System;

namespace VelneTia.Mobile.ViewModels
{
    public class MenuPageViewModel : ViewModelBase
    {
        private IUserService _userService { get; }
        
        public DelegateCommand<string> NavigateCommand { get; }

        private string _project;
        public string Project
        {
            get => _project;
            set => SetProperty(ref _project, value);
        }

        public MenuPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IUserService userService)
            : base(navigationService, eventAggregator)
        {
            _userService = userService;
            NavigateCommand = new DelegateCommand<string>(OnNavigateCommandExecuted, CanExecuteOnNavigateCommand);

            // Reads the project name once at construction; later changes arrive through the event
            // subscription below.
            UpdateProject();
            InitialiseEvents();
        }

        private void InitialiseEvents()
        {
            _eventAggregator.GetEvent<ProjectUpdatedEvent>().Subscribe(UpdateProject);
        }

        private void UpdateProject()
        {
            Project = App.ProjectName;
        }

        /// <summary>
        /// Disables navigation while IsBusy is true.
        /// </summary>
        private bool CanExecuteOnNavigateCommand(string s)
        {
            return !IsBusy;
        }

        private async void OnNavigateCommandExecuted(string path)
        {
            // "Logout" becomes an absolute navigation to Login, which resets the stack; any other
            // string is passed on as a relative path.
            if (path == "Logout")
            {
                await _navigationService.NavigateAsync("/Login");
            }
            else
            {
                await _navigationService.NavigateAsync(path);
            }
        }
    }
}
