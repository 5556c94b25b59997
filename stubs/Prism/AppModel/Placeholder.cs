// Stand-in for Prism 7.0: the app only names this namespace in a using line; nothing in it is used.
namespace Prism.AppModel
{
    internal static class AppModelPlaceholder { }
}
