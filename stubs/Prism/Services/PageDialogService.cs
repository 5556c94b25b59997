// Stand-in for Prism 7.0 (Prism.Forms), written from the app's callers.
using System;
using System.Threading.Tasks;
using Prism.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    /// <summary>Shows dialogs on the current page, on the main thread. It sends the same
    /// MessagingCenter messages as Page.DisplayAlert/DisplayActionSheet (Page.AlertSignalName /
    /// Page.ActionSheetSignalName, sender = the current page) but without waiting for the page to
    /// be platform-enabled, so whoever answers them (the platform, or a test) gets them at once.</summary>
    public class PageDialogService : IPageDialogService
    {
        private readonly Application _application;

        /// <summary>Dialogs go to the pages of the application that the container belongs to.</summary>
        public PageDialogService(Prism.Ioc.IContainerProvider container)
        {
            _application = ((Prism.Ioc.ContainerRegistry)container).Application;
        }

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
            => DisplayAlertAsync(title, message, null, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
            => MainThread.RunAsync(() =>
            {
                var args = new AlertArguments(title, message, acceptButton, cancelButton);
                MessagingCenter.Send(CurrentPage(), Page.AlertSignalName, args);
                return args.Result.Task;
            });

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
            => MainThread.RunAsync(() =>
            {
                var args = new ActionSheetArguments(title, cancelButton, destroyButton, otherButtons ?? new string[0]);
                MessagingCenter.Send(CurrentPage(), Page.ActionSheetSignalName, args);
                return args.Result.Task;
            });

        private Page CurrentPage()
            => PageUtilities.GetCurrentPage(_application.MainPage)
               ?? throw new InvalidOperationException("There is no page to show the dialog on.");
    }
}
