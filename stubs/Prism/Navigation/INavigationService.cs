// Stand-in for Prism 7.0 (Prism.Forms), written from the app's callers.
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        /// <summary>Navigates by name: "X" (relative), "../X", "/X" or "/X/Y" (absolute),
        /// or a chain like "Menu/NavigationPage/X".</summary>
        Task NavigateAsync(string name);

        Task NavigateAsync(string name, NavigationParameters parameters);

        Task<bool> GoBackAsync();

        Task<bool> GoBackAsync(NavigationParameters parameters);
    }

    /// <summary>The overloads the app calls with modal/animated flags, and the helpers beyond the interface.</summary>
    public static class INavigationServiceExtensions
    {
        public static Task NavigateAsync(this INavigationService navigationService, string name, NavigationParameters parameters, bool? useModalNavigation, bool animated)
            => navigationService is PageNavigationService pns
                ? pns.NavigateAsync(name, parameters, useModalNavigation, animated)
                : navigationService.NavigateAsync(name, parameters);

        public static Task<bool> GoBackAsync(this INavigationService navigationService, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
            => navigationService is PageNavigationService pns
                ? pns.GoBackAsync(parameters, useModalNavigation, animated)
                : navigationService.GoBackAsync(parameters);

        public static Task GoBackToRootAsync(this INavigationService navigationService, NavigationParameters parameters = null)
            => navigationService is PageNavigationService pns
                ? pns.GoBackToRootAsync(parameters)
                : Task.CompletedTask;

        /// <summary>The path of navigation names from the root to this service's page,
        /// e.g. "/Menu/NavigationPage/TaskBriefs/TaskBriefComplete".</summary>
        public static string GetNavigationUriPath(this INavigationService navigationService)
            => navigationService is PageNavigationService pns ? pns.GetNavigationUriPath() : "/";
    }
}
