/*
 * Backs a forgot-password page. Submit requires a non-blank email, asks the user service to start
 * a password reset for it, tells the user to expect an email and goes back. Back only goes back.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Services;
using System;

namespace VelneTia.Mobile.ViewModels
{
    public class ForgotPasswordPageViewModel : ViewModelBase
    {
        private string _email;
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }
        private IUserService _userService { get; }
        private IPageDialogService _pageDialogService { get; }

        public DelegateCommand SubmitCommand { get; }
        public DelegateCommand BackCommand { get; }

        public ForgotPasswordPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IUserService userService, IPageDialogService pageDialogService)
            : base(navigationService, eventAggregator)
        {
            Title = "Forgot Password";
            _userService = userService;
            _pageDialogService = pageDialogService;

            SubmitCommand = new DelegateCommand(Submit, CanExecute);
            BackCommand = new DelegateCommand(Back, CanExecute);
        }

        private async void Back()
        {
            IsBusy = true;

            // Uses the same GoBackAsync arguments as Submit does after a reset request.
            await _navigationService.GoBackAsync(null, true, true);

            IsBusy = false;
        }

        private async void Submit()
        {
            IsBusy = true;

            // A blank or whitespace-only email shows an alert and clears IsBusy here, because the
            // early return skips the final reset.
            if (String.IsNullOrWhiteSpace(Email))
            {
                await _pageDialogService.DisplayAlertAsync("Email", "Please enter your email address", "Ok");
                IsBusy = false;
                return;
            }

            // The call's return value is not read, so the confirmation below appears once the call
            // completes.
            await _userService.ForgotPassword(Email);

            await _pageDialogService.DisplayAlertAsync("Password", "You should receive an email to reset your password", "Ok");

            await _navigationService.GoBackAsync(null, true, true);

            IsBusy = false;
        }
    }
}
