// Stand-in for Prism 7.0 (Prism.Forms), written from the app's callers.
using System.Linq;
using Xamarin.Forms;

namespace Prism.Common
{
    public static class PageUtilities
    {
        /// <summary>The page the user sees: top of the modal stack first, then down through
        /// MasterDetailPage.Detail, and NavigationPage.CurrentPage.</summary>
        public static Page GetCurrentPage(Page mainPage)
        {
            if (mainPage == null) return null;
            var modal = mainPage.Navigation?.ModalStack?.LastOrDefault();
            return Descend(modal ?? mainPage);
        }

        internal static Page Descend(Page page)
        {
            while (true)
            {
                Page next = null;
                if (page is MasterDetailPage md) next = md.Detail;
                else if (page is NavigationPage np) next = np.CurrentPage;
                if (next == null || next == page) return page;
                page = next;
            }
        }
    }
}
