/*
 * Runs two-step PIN creation for the current user: enter a PIN, enter it again to confirm, then
 * save it and go to PIN login. IsPinStep1 and IsPinStep2 choose which entry is shown, and
 * OnNavigatedTo loads the user and starts at step one. ValidatePin1 stores the first entry as Pin
 * and PinSuccessfulCommand moves to step two. ValidatePin2 stores ConfirmPin and compares it with
 * Pin, and ErrorCommand goes back to step one. ConfirmPinSuccessfulCommand saves ConfirmPin for
 * the user loaded earlier, so that load must already have finished.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using IFileHelper = VelneTia.Mobile.Helpers.IFileHelper;
using Prism.Events;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    public class PinSetupPageViewModel : ViewModelBase
    {
        private IUserService UserService { get; }
        private IFileHelper FileHelper { get; }

        private string _logo;
        public string Logo
        {
            get { return _logo; }
            set
            {
                SetProperty(ref _logo, value);
            }
        }

        private string _logoText;
        public string LogoText
        {
            get { return _logoText; }
            set
            {
                SetProperty(ref _logoText, value);
            }
        }

        private string _pin;
        public string Pin
        {
            get { return _pin; }
            set
            {
                SetProperty(ref _pin, value);
            }
        }


        private string _confirmPin;
        public string ConfirmPin
        {
            get { return _confirmPin; }
            set
            {
                SetProperty(ref _confirmPin, value);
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


        private bool _isPinStep1;
        public bool IsPinStep1
        {
            get { return _isPinStep1; }
            set
            {
                SetProperty(ref _isPinStep1, value);
            }
        }

        private bool _isPinStep2;
        public bool IsPinStep2
        {
            get { return _isPinStep2; }
            set
            {
                SetProperty(ref _isPinStep2, value);
            }
        }

        


        public Func<IList<char>, bool> ValidatePin1 { get; }
        public Func<IList<char>, bool> ValidatePin2 { get; }

        public DelegateCommand ForgotPinCommand { get; }
        public ICommand ErrorCommand { get; }
        public ICommand PinSuccessfulCommand { get; set; }
        public ICommand ConfirmPinSuccessfulCommand { get; }

        /// <summary>
        /// Set by OnNavigatedTo and by ForgotPin; ConfirmPinSuccessfulCommand saves the PIN against
        /// whatever this holds.
        /// </summary>
        private User user;

        public PinSetupPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            IUserService userService,
            IFileHelper fileHelper) :
            base(navigationService, eventAggregator)
        {
            UserService = userService;
            FileHelper = fileHelper;

            // Accepts any first entry; the only check happens in ValidatePin2.
            ValidatePin1 = arg =>
            {
                Pin = string.Join("", arg);
                return true;
            };
            // Compares position by position over ConfirmPin's length. For example, Pin "1234" and
            // ConfirmPin "1243" differ at index 2, which sets DisplayException and
            // ExceptionMessage and returns false, while "1234" against "1234" returns true.
            ValidatePin2 = arg =>
            {
                ConfirmPin = string.Join("", arg);
                for (var i = 0; i < ConfirmPin.Length; i++)
                {
                    if (Pin[i] != ConfirmPin[i])
                    {
                        DisplayException = true;
                        ExceptionMessage = "Incorrect Pin Entered";
                        return false;
                    }
                }
                return true;
            };

            ForgotPinCommand = new DelegateCommand(ForgotPin, CanExecute);
            // Both step flags are set so that only one entry is visible at a time.
            PinSuccessfulCommand = new Command(() =>
            {
                IsPinStep1 = false;
                IsPinStep2 = true;
                return;
            });
            // Sends the user back to the first entry to start over.
            ErrorCommand = new Command(() =>
            {
                IsPinStep1 = true;
                IsPinStep2 = false;
                return;
            });
            // Uses the constructor's userService parameter, the same instance stored in
            // UserService. It navigates to PinLogin only when SaveNewPin reports success;
            // otherwise the step flags are left unchanged.
            ConfirmPinSuccessfulCommand = new Command(async () =>
            {
                var result = await userService.SaveNewPin(user, ConfirmPin);
                if (result)
                {
                    await _navigationService.NavigateAsync("PinLogin", null, true, true);
                }
                return;
            });

            UpdateVersion();
        }

        private void UpdateVersion()
        {
            // Uses the same fallback as the PIN login page: any failure gives "Dev: Unknown".
            try
            {
                var build = FileHelper.GetBuild();
                var devVersion = FileHelper.GetVersion();
                Version = $"Dev: v{devVersion} | build({build})";
            }
            catch
            {
                Version = "Dev: Unknown";
            }
        }

        private async void ForgotPin()
        {
            IsBusy = true;

            user = await UserService.GetCurrentUser();
            await UserService.ClearPin(user);

            await _navigationService.NavigateAsync("/Login");
            IsBusy = false;            
        }

        /// <summary>
        /// This is async void, so the step flags are set only after GetCurrentUser completes, and
        /// the first entry appears once the user is loaded.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            user = await UserService.GetCurrentUser();
            IsPinStep1 = true;
            IsPinStep2 = false;
        }
    }
}
