/*
 * Drives the login page: email and password login, the PIN route, forgot password and the version
 * label. The constructor picks the platform padding, fills the email from the stored current user
 * and formats the version. A successful authentication initialises the local user, clears the
 * email and waits briefly. It then routes to PIN login or PIN setup through UsePinLogin. On
 * arrival, a stored user with a non-empty PIN and a refresh token goes straight to PIN login,
 * unless the "SkipPin" parameter is true.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    public class LoginPageViewModel : ViewModelBase
	{
        private string _email;
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        private string _password;
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

		private IAuthenticationService _authenticationService { get; }
        private IUserService _userService { get; }
        private IFileHelper _fileHelper { get; }
        private ISyncService _syncService { get; }


        /// <summary>
        /// Only ever set to true, in OnNavigatedTo, when the stored user has a non-empty HashedPin;
        /// nothing in this view model sets it back to false.
        /// </summary>
        private bool HasPin { get; set; }

		public DelegateCommand PinLoginCommand { get; }

        private string _version;
        public string Version
        {
            get => _version;
            set => SetProperty(ref _version, value);
        }

        private Thickness _loginPadding;
        public Thickness LoginPadding
        {
            get => _loginPadding;
            set => SetProperty(ref _loginPadding, value);
        }

		public DelegateCommand LoginCommand { get; }
        public DelegateCommand ForgotPasswordCommand { get; }

        public LoginPageViewModel(INavigationService navigationService, 
                                IEventAggregator eventAggregator, 
                                IAuthenticationService authenticationService, 
                                IUserService userService, 
                                IFileHelper fileHelper,
                                 ISyncService syncService) : base(navigationService, eventAggregator)
        {
            Title = "Login";

            // iOS gets extra top padding; all other platforms get zero on every side.
            if (Device.RuntimePlatform == Device.iOS)
                LoginPadding = new Thickness(0, 20, 0, 0);
            else
                LoginPadding = new Thickness(0, 0, 0, 0);

            _authenticationService = authenticationService;
            _userService = userService;
            _fileHelper = fileHelper;
            _syncService = syncService;

            // Async void, so it starts without being awaited, and the commands and version below
            // are set while the stored user is still being read.
            InitialiseCurrentUser();

            LoginCommand = new DelegateCommand(Login, CanExecute);
            ForgotPasswordCommand = new DelegateCommand(ForgotPassword, CanExecute);
			PinLoginCommand = new DelegateCommand(UsePinLogin, CanExecute);

            UpdateVersion();
        }

        private void UpdateVersion()
        {
            try
            {
                // An exception from either helper call falls back to "Unknown"; otherwise version
                // 1.2 and build 34 give "v(1.2) | build(34)".
                var build = _fileHelper.GetBuild();
                var version = _fileHelper.GetVersion();
                Version = $"v({version}) | build({build})";
            }
            catch
            {
                Version = "Unknown";
            }
        }

        private async void InitialiseCurrentUser()
		{
			if (!string.IsNullOrEmpty(Email))
            {
                return;
            }

			var user = await _userService.GetCurrentUser();

			// With no stored user, Email becomes null.
			Email = user?.Email;
		}

		private async void Login()
		{
            IsBusy = true;
            App.Offline = false;

			var result = await _authenticationService.AuthenticateUser(Email, Password);

			// Only LoginError.None continues. NoCredentials and any other result leave the user on
			// this page with IsBusy cleared.
			switch (result)
			{
				case LoginError.None:
                    await Success();
					break;
				case LoginError.NoCredentials:
					break;
			}

			IsBusy = false;
		}

		private async void UsePinLogin()
		{
			IsBusy = true;

            var currentUser = await _userService.GetCurrentUser();

            // Any non-null HashedPin, even an empty one, leads to PIN login here; with no stored
            // user, PIN setup opens.
            if (currentUser?.HashedPin != null)
            {
                await _navigationService.NavigateAsync("PinLogin", null, true, true);
            }
            else
            {
                await _navigationService.NavigateAsync("PinSetup", null, true, true);
            }

			IsBusy = false;
		}

        private async Task Success()
        {
            // If the user can't be initialised, IsBusy is cleared here and the PIN step is
            // skipped.
            bool userInitialised = await _userService.InitialiseUser(Email, Password);

            if (!userInitialised)
            {
                IsBusy = false;
                return;
            }

            Email = string.Empty;

            await Task.Delay(500);

            // UsePinLogin is async void, so it is started without being awaited, and Login can
            // clear IsBusy before this navigation finishes.
            UsePinLogin();
        }

        private async void ForgotPassword()
        {
            IsBusy = true;

            await _userService.ClearRefreshToken();

            await _navigationService.NavigateAsync("ForgotPassword", null, true, true);

            IsBusy = false;
        }

        public async override void OnNavigatedTo(NavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

            // SkipPin is cast to bool when present and treated as false when absent. A true value
            // keeps the user on this page even when a PIN is set.
            var forceLogin = parameters["SkipPin"] != null ? (bool)parameters["SkipPin"] : false;

			var user = await _userService.GetCurrentUser();

			if (user != null)
			{
				Email = user.Email;

				// An empty HashedPin counts as no PIN here, unlike UsePinLogin, which only checks
				// for null.
				if (user.HashedPin != null && user.HashedPin.Length > 0)
                    HasPin = true;

                if (HasPin && !string.IsNullOrEmpty(user.Refresh_Token) && !forceLogin)
				{
					IsBusy = true;

					// The leading slash makes this an absolute navigation, which replaces the
					// navigation stack with the PIN login page.
					await _navigationService.NavigateAsync("/PinLogin");

					IsBusy = false;
				}
            }
        }
	}
}
