// Stand-in for Prism 7.0 (Prism.Forms), written from the app's callers.
namespace Prism.Navigation
{
    /// <summary>Called on a page and on its view model (BindingContext) as navigation moves.</summary>
    public interface INavigationAware
    {
        void OnNavigatedFrom(NavigationParameters parameters);
        void OnNavigatedTo(NavigationParameters parameters);
        void OnNavigatingTo(NavigationParameters parameters);
    }

    /// <summary>Called on a page and its view model when the page is removed from navigation.</summary>
    public interface IDestructible
    {
        void Destroy();
    }
}
