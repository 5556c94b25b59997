/*
 * Gives every page view model a shared error banner (DisplayException and ExceptionMessage) and
 * Title/IsBusy state, driven by app-wide events it subscribes to through Prism's event aggregator
 * when constructed. Exception, token and sync events set or clear the banner; logout and
 * invalid-token events navigate to the login page. Navigation callbacks clear the banner on each
 * page change unless a sync is running, so a sync message stays visible across pages.
 */
using System;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using VelneTia.Mobile.Events;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Common;
using VelneTia.Mobile.Views;

namespace VelneTia.Mobile.ViewModels
{
    public class ViewModelBase : BindableBase, INavigationAware, IDestructible
    {
        private string _title;
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        private bool _isBusy;
        public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }

        /// <summary>
        /// Static, so one throttle covers all view models; it starts at DateTime.MinValue, so the
        /// first invalid-token event always passes the 10-second check.
        /// </summary>
        private static DateTime ForceLoginDate { get; set; }

        /// <summary>
        /// Lets commands be disabled while IsBusy is true.
        /// </summary>
        protected bool CanExecute() => !IsBusy;

        protected INavigationService _navigationService { get; private set; }
        protected IEventAggregator _eventAggregator { get; private set; }

        private bool _displayException;
        public bool DisplayException { get => _displayException; set => SetProperty(ref _displayException, value); }

        private string _exceptionMessage;
        public string ExceptionMessage { get => _exceptionMessage; set => SetProperty(ref _exceptionMessage, value); }

        public ViewModelBase(INavigationService navigationService, IEventAggregator eventAggregator)
        {
            this._navigationService = navigationService;
            this._eventAggregator = eventAggregator;
            InitialiseEvents();
        }
        private void InitialiseEvents()
        {
            _eventAggregator.GetEvent<ExceptionEvent>().Subscribe(ExceptionThrown);
            _eventAggregator.GetEvent<SyncEvent>().Subscribe(Syncing);
            _eventAggregator.GetEvent<SyncSuccessEvent>().Subscribe(SyncSuccess);
            _eventAggregator.GetEvent<LogoutEvent>().Subscribe(Logout);
            _eventAggregator.GetEvent<RefreshTokenInvalidEvent>().Subscribe(this.RefreshTokenInvalidExceptionThrown);
        }

        /// <summary>
        /// Offline wins over a timeout, and a timeout wins over the raw exception text.
        /// </summary>
        private void ExceptionThrown(Exception ex)
        {
            DisplayException = true;
            if (App.Offline)
            {
                ExceptionMessage = "Offline Mode";
                return;
            }
            if (ex is TaskCanceledException)
            {
                ExceptionMessage = "Connection Timed Out";
                return;
            }
            ExceptionMessage = $"{ex.Message}";
        }
        protected async virtual void RefreshTokenInvalidExceptionThrown(Exception ex)
        {
            DisplayException = true;
            // The ternary binds first, so offline shows "Offline"; otherwise "Re-Login" is joined
            // directly to the exception message with no separator.
            ExceptionMessage = App.Offline ? "Offline" : "Re-Login" + $"{ex.Message}";
            // Only one redirect per 10 seconds: an event at 0s navigates and resets the stamp, and
            // another at 4s only updates the banner.
            if ((DateTime.Now - ForceLoginDate).TotalSeconds > 10)
            {
                ForceLoginDate = DateTime.Now;
                NavigationParameters p = new NavigationParameters();
                p.Add("SkipPin", true);
                // The leading slash makes this an absolute Prism navigation, replacing the
                // navigation stack with the login page.
                await _navigationService.NavigateAsync("/Login",p);
            }
        }

        /// <summary>
        /// Holds the last SyncEvent state; while true, SyncSuccess and navigation callbacks leave
        /// the sync message in place.
        /// </summary>
        bool _syncing;
        private void Syncing(SyncPayload payload)
        {
            _syncing = payload.Syncing;
            DisplayException = payload.Syncing;
            ExceptionMessage = payload.Syncing ? payload.Message : "";
        }
        private async void Logout()
        {
            var page = PageUtilities.GetCurrentPage(Application.Current.MainPage);
            // Skips navigating when the login page is already showing.
            if (page is LoginPage) return;
            await _navigationService.NavigateAsync("/Login");
        }
        private void SyncSuccess()
        {
            // A success arriving while a sync is still flagged does not clear its message.
            if (_syncing) return;
            DisplayException = false;
            ExceptionMessage = string.Empty;
        }

        public virtual void OnNavigatedFrom(NavigationParameters parameters)
        {
            // Each navigation callback clears any leftover error unless a sync is running.
            if (_syncing) return;
            DisplayException = false;
            ExceptionMessage = string.Empty;
        }

        public virtual void OnNavigatedTo(NavigationParameters parameters)
        {
            if (_syncing) return;
            DisplayException = false;
            ExceptionMessage = string.Empty;
        }

        public virtual void OnNavigatingTo(NavigationParameters parameters)
        {
            if (_syncing) return;
            DisplayException = false;
            ExceptionMessage = string.Empty;
        }

        public virtual void Destroy()
        {
        }
    }
}
