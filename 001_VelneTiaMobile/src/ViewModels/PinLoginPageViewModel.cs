/*
 * Handles PIN sign-in for the stored current user. The PIN entry control reports its digits
 * through ValidatorFunc, which stores them as Pin. LoginCommand and PinSuccessfulCommand both run
 * Login, which tries online authentication first and falls back to an offline check when that
 * reports LoginError.Exception. A successful online login initialises the user with the PIN before
 * going to the site pack list, and an offline one sets App.Offline and goes straight there. An
 * exception from the online attempt clears the refresh token and sends the user to the full login
 * page with SkipPin set, while ForgotPin clears the stored PIN and also returns to that page.
 */
using IFileHelper = VelneTia.Mobile.Helpers.IFileHelper;
using Prism.Navigation;
using Prism.Events;
using Prism.Commands;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.Generic;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using VelneTia.Mobile.Events;
using Xamarin.Forms;
using VelneTia.Mobile.Constants;

namespace VelneTia.Mobile.ViewModels
{
    public class PinLoginPageViewModel : ViewModelBase
    {
        private IAuthenticationService _authenticationService { get; }
        private IUserService _userService { get; }
        private IFileHelper _fileHelper { get; }
        private ISyncService _syncService { get; }


        private string _pin;
        public string Pin
        {
            get { return _pin; }
            set
            {
                SetProperty(ref _pin, value);
            }
        }


        private string _version;
        public string Version
        {
            get { return _version; }
            set
            {
                SetProperty(ref _version, value);
            }
        }

        public DelegateCommand LoginCommand { get; }
        public DelegateCommand ForgotPinCommand { get; }
        public ICommand ErrorCommand { get; }
        public ICommand PinSuccessfulCommand { get; }



        public PinLoginPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IAuthenticationService authenticationService,
            IUserService userService,
            IFileHelper fileHelper,
            ISyncService syncService) :
            base(navigationService, eventAggregator)
        {
            _authenticationService = authenticationService;
            _userService = userService;
            _fileHelper = fileHelper;
            _syncService = syncService;

            // Always returns true, so the PIN control treats every entry as valid and the real
            // check happens in Login. Digits are joined in order, e.g. ['1','2','3','4'] becomes
            // "1234". Each call also publishes SyncSuccessEvent.
            ValidatorFunc = arg =>
            {
                
                Pin = string.Join("", arg);
                _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
                return true;
            };


            // ObservesProperty re-evaluates LoginCanExecute whenever Pin changes, so the command
            // becomes enabled once a non-blank PIN exists.
            LoginCommand = new DelegateCommand(Login, LoginCanExecute).ObservesProperty(() => Pin);
            ForgotPinCommand = new DelegateCommand(ForgotPin, CanExecute);

            // Errors reported by the PIN control are ignored.
            ErrorCommand = new Command(() => { return; });
            // Login is async void and is not awaited, so this command returns before the login
            // finishes.
            PinSuccessfulCommand = new Command(async () =>
            {
                Login();
                return;
            });

            UpdateVersion();
        }

        private void UpdateVersion()
        {
            // Any failure while reading the version or build falls back to "Dev: Unknown" instead
            // of escaping the constructor.
            try
            {
                var build = _fileHelper.GetBuild();
                var devVersion = _fileHelper.GetVersion();
                Version = $"Dev: v{devVersion} | build({build})";
            } catch
            {
                Version = "Dev: Unknown";
            }
        }


        public Func<IList<char>, bool> ValidatorFunc { get; }

        /// <summary>
        /// Requires a non-blank Pin and no operation already in progress.
        /// </summary>
        private bool LoginCanExecute() => !string.IsNullOrWhiteSpace(Pin) && !IsBusy;

        private async void Login()
        {
            IsBusy = true;
            // Each attempt starts in online mode; only TryOffline sets this back to true.
            App.Offline = false;
            var user = await _userService.GetCurrentUser();
            try
            {
                var attemptedLogin = await _authenticationService.AuthenticateUser(user, Pin);
                // Any other LoginError value falls through with no navigation, leaving the user on
                // this page.
                switch (attemptedLogin)
                {
                    case LoginError.None:
                        await Success();
                        break;
                    case LoginError.Exception:
                        await TryOffline();
                        break;
                }
            }
            catch
            {
                // After the refresh token is cleared, the user goes to the root Login page with a
                // SkipPin flag passed as a parameter.
                await _userService.ClearRefreshToken();
                user = await _userService.GetCurrentUser();
                var parameters = new NavigationParameters();
                parameters.Add("SkipPin", true);
                await _navigationService.NavigateAsync("/Login", parameters);
            }
            // Reached on every path, including after navigation.
            IsBusy = false;
        }

        private async Task TryOffline()
        {
            var user = await _userService.GetCurrentUser();
            // Checks the PIN offline for the same user. If that check fails nothing changes and
            // the user stays on this page.
            var isAuthenticated = await _authenticationService.AuthenticateUserOffline(user, Pin);
            if (isAuthenticated)
            {
                App.Offline = true;
                await _navigationService.NavigateAsync("Menu/NavigationPage/SitePackList");
            }
        }

        private async Task Success()
        {
            var user = await _userService.GetCurrentUser();
            // Without a current user the app starts over at the root Login page.
            if (user == null)
            {
                await _navigationService.NavigateAsync("/Login");
                return;
            }

            // If initialisation fails, IsBusy is cleared and the user stays here.
            if (await _userService.InitialiseUser(user, Pin) == false)
            {
                IsBusy = false;
                return;
            }

            await Task.Delay(500);
            await _navigationService.NavigateAsync("Menu/NavigationPage/SitePackList");
        }




        private async void ForgotPin()
        {
            IsBusy = true;
            var user = await _userService.GetCurrentUser();
            // ClearPin is called only when there is a user, but navigation to Login happens either
            // way.
            if (user != null)
            {
                await _userService.ClearPin(user);
            }
            await _navigationService.NavigateAsync("/Login");
            IsBusy = false;
        }
    }
}
