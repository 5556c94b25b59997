// Stand-in for Prism 7.0 (Prism.Forms), written from the app's callers.
// Each view model gets one of these bound to its own page; relative navigation starts from that page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Prism.Common;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public class PageNavigationService : INavigationService
    {
        private static readonly ConditionalWeakTable<Page, string> NavigationNames = new ConditionalWeakTable<Page, string>();

        private readonly ContainerRegistry _container;

        /// <summary>The page this service navigates from; null for the application-level service,
        /// whose navigation always replaces MainPage.</summary>
        public Page Page { get; }

        internal PageNavigationService(ContainerRegistry container, Page page)
        {
            _container = container;
            Page = page;
        }

        private Application App => _container.Application;

        // ---- INavigationService -------------------------------------------------------------

        public Task NavigateAsync(string name) => NavigateAsync(name, null, null, true);

        public Task NavigateAsync(string name, NavigationParameters parameters) => NavigateAsync(name, parameters, null, true);

        public Task<bool> GoBackAsync() => GoBackAsync(null, null, true);

        public Task<bool> GoBackAsync(NavigationParameters parameters) => GoBackAsync(parameters, null, true);

        /// <summary>useModalNavigation true pushes modally; animated is ignored.</summary>
        public virtual Task NavigateAsync(string name, NavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("A navigation name is required.", nameof(name));
            // Prism passes the animated flag on to Forms; here every push and pop runs with
            // animation off.
            return MainThread.RunAsync(() => DoNavigateAsync(name.Trim(), parameters ?? new NavigationParameters(), useModalNavigation == true));
        }

        public virtual Task<bool> GoBackAsync(NavigationParameters parameters, bool? useModalNavigation, bool animated)
            => MainThread.RunAsync(() => DoGoBackAsync(parameters ?? new NavigationParameters(), useModalNavigation));

        public virtual Task GoBackToRootAsync(NavigationParameters parameters)
            => MainThread.RunAsync(() => DoGoBackToRootAsync(parameters ?? new NavigationParameters()));

        /// <summary>"/A/B/C": navigation names from the root of what is shown down to this page.</summary>
        public string GetNavigationUriPath()
        {
            var main = App.MainPage;
            if (main == null || Page == null) return "/";
            var names = new List<string>();
            if (AppendPath(main, Page, names)) return "/" + string.Join("/", names);
            foreach (var modal in main.Navigation.ModalStack)
            {
                if (AppendPath(modal, Page, names)) return "/" + string.Join("/", names);
            }
            return "/" + string.Join("/", names);
        }

        // ---- navigate -----------------------------------------------------------------------

        private async Task DoNavigateAsync(string name, NavigationParameters parameters, bool modal)
        {
            // Prism first asks IConfirmNavigation on the current page and its view model and drops
            // the navigation on refusal; this stub never asks.
            bool absolute = name.StartsWith("/", StringComparison.Ordinal);
            var segments = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            int up = 0;
            while (up < segments.Count && segments[up] == "..") up++;
            segments = segments.Skip(up).ToList();
            if (segments.Count == 0 || segments.Contains(".."))
                throw new ArgumentException($"Unsupported navigation path '{name}'.", nameof(name));

            if (absolute || Page == null)
            {
                await ReplaceMainPageAsync(segments, parameters);
            }
            else if (up > 0)
            {
                await ReplaceCurrentAsync(up, segments, parameters, modal);
            }
            else if (Page is MasterDetailPage masterDetail && !modal)
            {
                await SetDetailAsync(masterDetail, segments, parameters);
            }
            else
            {
                await PushAsync(Page, segments, parameters, modal);
            }
        }

        /// <summary>"/X/Y": the new chain becomes MainPage; pages of the old one are destroyed.</summary>
        private async Task ReplaceMainPageAsync(List<string> segments, NavigationParameters parameters)
        {
            var app = App;
            var beforePath = VisiblePath();
            var chain = await BuildChainAsync(segments, parameters);
            var old = new List<Page>();
            if (app.MainPage != null)
            {
                foreach (var modal in app.MainPage.Navigation.ModalStack.Reverse().ToList())
                {
                    Collect(modal, old);
                    await ServicePop(() => app.MainPage.Navigation.PopModalAsync(false));
                }
                Collect(app.MainPage, old);
            }
            app.MainPage = chain.Root;
            Shown(beforePath, parameters, chain);
            foreach (var page in old) Destroy(page);
        }

        /// <summary>From a MasterDetailPage: the chain becomes its Detail, and the menu closes.</summary>
        private async Task SetDetailAsync(MasterDetailPage masterDetail, List<string> segments, NavigationParameters parameters)
        {
            var beforePath = VisiblePath();
            var chain = await BuildChainAsync(segments, parameters);
            var old = new List<Page>();
            if (masterDetail.Detail != null) Collect(masterDetail.Detail, old);
            masterDetail.Detail = chain.Root;
            // Prism lets the MasterDetailPage or its view model set this through
            // IMasterDetailPageOptions.IsPresentedAfterNavigation; here the menu always closes.
            masterDetail.IsPresented = false;
            Shown(beforePath, parameters, chain);
            foreach (var page in old) Destroy(page);
        }

        /// <summary>Relative "X" (or "X/Y"): pushed onto the NavigationPage that holds <paramref name="from"/>,
        /// or modally when there is none, when asked, or when the chain starts with a container page.</summary>
        private async Task PushAsync(Page from, List<string> segments, NavigationParameters parameters, bool modal)
        {
            var beforePath = VisiblePath();
            var chain = await BuildChainAsync(segments, parameters, pushContentPagesOnto: modal ? null : ParentNavigationPage(from));
            if (chain.PushedOnto == null)
            {
                await App.MainPage.Navigation.PushModalAsync(chain.Root, false);
            }
            Shown(beforePath, parameters, chain);
        }

        /// <summary>"../X": the page of this service is removed, then X is shown in its place.</summary>
        private async Task ReplaceCurrentAsync(int up, List<string> segments, NavigationParameters parameters, bool modal)
        {
            var navigationPage = ParentNavigationPage(Page);
            if (navigationPage == null || modal)
            {
                // Not in a NavigationPage: close the modal this page sits in, then push X modally.
                var top = TopLevel(Page);
                var stack = App.MainPage?.Navigation.ModalStack;
                if (stack == null || stack.Count == 0 || stack[stack.Count - 1] != top)
                    throw new InvalidOperationException("'../' needs a page inside a NavigationPage or on top of the modal stack.");
                var modalBeforePath = VisiblePath();
                var chain = await BuildChainAsync(segments, parameters);
                var removed = new List<Page>();
                Collect(top, removed);
                await ServicePop(() => App.MainPage.Navigation.PopModalAsync(false));
                await App.MainPage.Navigation.PushModalAsync(chain.Root, false);
                Shown(modalBeforePath, parameters, chain);
                foreach (var page in removed) Destroy(page);
                return;
            }

            var pagesToRemove = new List<Page>();
            var navStack = navigationPage.Navigation.NavigationStack.ToList();
            int index = navStack.IndexOf(ContainerChild(navigationPage, Page));
            for (int i = Math.Max(0, index - up + 1); i <= index && i >= 0; i++) pagesToRemove.Add(navStack[i]);
            // Anything pushed above this page goes too, so X lands directly where it stood.
            for (int i = index + 1; i < navStack.Count; i++) pagesToRemove.Add(navStack[i]);

            var beforePath = VisiblePath();
            var pushed = await BuildChainAsync(segments, parameters, pushContentPagesOnto: navigationPage);
            if (pushed.PushedOnto == null)
                await App.MainPage.Navigation.PushModalAsync(pushed.Root, false);
            var destroyed = new List<Page>();
            foreach (var page in pagesToRemove)
            {
                Collect(page, destroyed);
                navigationPage.Navigation.RemovePage(page);
            }
            Shown(beforePath, parameters, pushed);
            foreach (var page in destroyed) Destroy(page);
        }

        // ---- go back ------------------------------------------------------------------------

        private async Task<bool> DoGoBackAsync(NavigationParameters parameters, bool? useModalNavigation)
        {
            var app = App;
            if (Page == null || app.MainPage == null) return false;
            var navigationPage = ParentNavigationPage(Page);
            var top = TopLevel(Page);
            var modalStack = app.MainPage.Navigation.ModalStack;
            bool isTopModal = modalStack.Count > 0 && modalStack[modalStack.Count - 1] == top;
            bool canPop = navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1;

            // No IConfirmNavigation check happens here, unlike Prism, where a refusal cancels the
            // go-back and returns false.
            var beforePath = VisiblePath();
            var removed = new List<Page>();
            if (isTopModal && (useModalNavigation == true || !canPop))
            {
                Collect(top, removed);
                await ServicePop(() => app.MainPage.Navigation.PopModalAsync(false));
            }
            else if (canPop && useModalNavigation != true)
            {
                var popped = navigationPage.CurrentPage;
                Collect(popped, removed);
                await ServicePop(() => navigationPage.PopAsync(false));
            }
            else
            {
                return false;
            }

            WentBack(beforePath, removed, parameters);
            return true;
        }

        private async Task DoGoBackToRootAsync(NavigationParameters parameters)
        {
            var navigationPage = Page == null ? null : ParentNavigationPage(Page);
            if (navigationPage == null || navigationPage.Navigation.NavigationStack.Count < 2) return;
            var beforePath = VisiblePath();
            var removed = new List<Page>();
            foreach (var page in navigationPage.Navigation.NavigationStack.Skip(1)) Collect(page, removed);
            await ServicePop(() => navigationPage.PopToRootAsync(false));
            WentBack(beforePath, removed, parameters);
        }

        /// <summary>The page left gets OnNavigatedFrom, the page now shown OnNavigatedTo; the pages removed are destroyed.</summary>
        private void WentBack(List<Page> beforePath, List<Page> removed, NavigationParameters parameters)
        {
            var after = SwapVisible(beforePath);
            var before = beforePath.LastOrDefault();
            if (before != null && before != after) Notify(before, a => a.OnNavigatedFrom(parameters));
            if (after != null) Notify(after, a => a.OnNavigatedTo(parameters));
            foreach (var page in removed) Destroy(page);
        }

        private async Task ServicePop(Func<Task> pop)
        {
            _container.ServicePops++;
            try { await pop(); } finally { _container.ServicePops--; }
        }

        /// <summary>A pop this service did not start (a NavigationPage's back arrow, the phone's back
        /// button on a modal page) is a go-back as GoBackAsync makes it.</summary>
        internal void OnPopped(Page popped)
        {
            if (_container.ServicePops > 0) return;
            var removed = new List<Page>();
            Collect(popped, removed);
            WentBack(PathTo(PageUtilities.GetCurrentPage(popped)), removed, new NavigationParameters());
        }

        // ---- building pages -----------------------------------------------------------------

        private sealed class Chain
        {
            public Page Root;                      // what is shown (or pushed modally)
            public NavigationPage PushedOnto;      // set when the pages were pushed onto an existing NavigationPage
            public List<Page> Pages = new List<Page>();
        }

        /// <summary>Creates the pages for the segments and nests them: a NavigationPage takes the
        /// content pages after it as its stack, a MasterDetailPage takes the rest as its Detail.
        /// With <paramref name="pushContentPagesOnto"/>, a chain of content pages is pushed onto it.</summary>
        private async Task<Chain> BuildChainAsync(List<string> segments, NavigationParameters parameters, NavigationPage pushContentPagesOnto = null)
        {
            var chain = new Chain();
            foreach (var segment in segments) chain.Pages.Add(CreatePage(segment));
            foreach (var page in chain.Pages) Notify(page, a => a.OnNavigatingTo(parameters));

            if (pushContentPagesOnto != null && chain.Pages.All(p => !IsContainer(p)))
            {
                foreach (var page in chain.Pages) await pushContentPagesOnto.PushAsync(page, false);
                chain.PushedOnto = pushContentPagesOnto;
                chain.Root = chain.Pages[0];
                return chain;
            }

            chain.Root = await ComposeAsync(chain.Pages, 0, segments);
            return chain;
        }

        private static bool IsContainer(Page page) => page is NavigationPage || page is MasterDetailPage;

        private static async Task<Page> ComposeAsync(List<Page> pages, int index, List<string> segments)
        {
            var page = pages[index];
            if (index == pages.Count - 1) return page;
            if (page is NavigationPage navigationPage)
            {
                for (int i = index + 1; i < pages.Count; i++)
                {
                    if (IsContainer(pages[i]))
                        throw new NotSupportedException($"'{segments[i]}' cannot be pushed inside '{segments[index]}'.");
                    await navigationPage.PushAsync(pages[i], false);
                }
                return navigationPage;
            }
            if (page is MasterDetailPage masterDetail)
            {
                masterDetail.Detail = await ComposeAsync(pages, index + 1, segments);
                return masterDetail;
            }
            throw new NotSupportedException($"'{segments[index]}' cannot hold the pages after it in the path '{string.Join("/", segments)}'.");
        }

        private Page CreatePage(string name)
        {
            var entry = _container.Navigation.Get(name);
            var provider = _container.Provider;
            var page = entry.ViewType.GetConstructor(Type.EmptyTypes) != null
                ? (Page)Activator.CreateInstance(entry.ViewType)
                : (Page)ActivatorUtilities.CreateInstance(provider, entry.ViewType);
            NavigationNames.Remove(page);
            NavigationNames.Add(page, name);
            if (page is NavigationPage navigationPage) navigationPage.Popped += (sender, e) => OnPopped(e.Page);

            var viewModelType = FindViewModelType(entry.ViewType);
            if (viewModelType != null)
            {
                var pageNavigation = new PageNavigationService(_container, page);
                page.BindingContext = ActivatorUtilities.CreateInstance(provider, viewModelType, pageNavigation);
            }
            return page;
        }

        /// <summary>Views.XPage → ViewModels.XPageViewModel in the view's assembly, or null.</summary>
        private static Type FindViewModelType(Type viewType)
        {
            var fullName = viewType.FullName;
            if (fullName == null || !fullName.Contains(".Views.")) return null;
            // "ViewModel" is always appended, so Views.OrderView maps to
            // ViewModels.OrderViewViewModel; Prism's convention appends only "Model" to a name
            // ending in "View", giving ViewModels.OrderViewModel.
            return viewType.Assembly.GetType(fullName.Replace(".Views.", ".ViewModels.") + "ViewModel", false);
        }

        // ---- lifecycle ----------------------------------------------------------------------

        private void Shown(List<Page> beforePath, NavigationParameters parameters, Chain chain)
        {
            var after = SwapVisible(beforePath);
            var before = beforePath.LastOrDefault();
            if (before != null && before != after && !chain.Pages.Contains(before))
                Notify(before, a => a.OnNavigatedFrom(parameters));
            foreach (var page in chain.Pages) Notify(page, a => a.OnNavigatedTo(parameters));
        }

        /// <summary>Pages from the top-level page down to the current page.</summary>
        private List<Page> VisiblePath() => PathTo(CurrentPage());

        private static List<Page> PathTo(Element element)
        {
            var path = new List<Page>();
            while (element is Page page)
            {
                path.Insert(0, page);
                element = page.Parent;
            }
            return path;
        }

        /// <summary>Forms sends no Appearing/Disappearing without a platform renderer, so they are sent here:
        /// Disappearing on the pages no longer on the visible path (innermost first), Appearing on
        /// those now on it (outermost first; Forms ignores a repeated call). Returns the current page.</summary>
        private Page SwapVisible(List<Page> beforePath)
        {
            var afterPath = VisiblePath();
            for (int i = beforePath.Count - 1; i >= 0; i--)
                if (!afterPath.Contains(beforePath[i])) beforePath[i].SendDisappearing();
            foreach (var page in afterPath) page.SendAppearing();
            return afterPath.LastOrDefault();
        }

        private static void Notify(Page page, Action<INavigationAware> action)
        {
            if (page is INavigationAware pageAware) action(pageAware);
            if (page.BindingContext is INavigationAware vmAware && !ReferenceEquals(vmAware, page)) action(vmAware);
        }

        private static void Destroy(Page page)
        {
            if (page is IDestructible pageDestructible) pageDestructible.Destroy();
            if (page.BindingContext is IDestructible vmDestructible && !ReferenceEquals(vmDestructible, page)) vmDestructible.Destroy();
        }

        /// <summary>The page and every page it holds (NavigationPage stack, MasterDetail Detail).</summary>
        private static void Collect(Page page, List<Page> into)
        {
            if (page == null || into.Contains(page)) return;
            if (page is NavigationPage np)
                foreach (var child in np.Navigation.NavigationStack.Reverse()) Collect(child, into);
            else if (page is MasterDetailPage md) Collect(md.Detail, into);
            into.Add(page);
        }

        // ---- page tree helpers --------------------------------------------------------------

        private Page CurrentPage() => PageUtilities.GetCurrentPage(App.MainPage);

        /// <summary>The NavigationPage whose stack holds the page (directly or through a container).</summary>
        private static NavigationPage ParentNavigationPage(Page page)
        {
            Element element = page;
            while (element != null)
            {
                if (element.Parent is NavigationPage np) return np;
                if (element.Parent is Application) return null;
                element = element.Parent;
            }
            return null;
        }

        /// <summary>The child of <paramref name="container"/> on the way to <paramref name="page"/>.</summary>
        private static Page ContainerChild(Page container, Page page)
        {
            Element element = page;
            while (element != null && element.Parent != container) element = element.Parent;
            return element as Page ?? page;
        }

        /// <summary>The page's topmost ancestor below the Application (MainPage or a modal page).</summary>
        private static Page TopLevel(Page page)
        {
            Element element = page;
            while (element.Parent is Page parent) element = parent;
            return (Page)element;
        }

        private string NameOf(Page page)
            => NavigationNames.TryGetValue(page, out var name) ? name : _container.Navigation.NameOf(page.GetType());

        private bool AppendPath(Page node, Page target, List<string> names)
        {
            if (node == null) return false;
            names.Add(NameOf(node));
            if (node == target) return true;
            if (node is NavigationPage np)
            {
                foreach (var child in np.Navigation.NavigationStack)
                    if (AppendPath(child, target, names)) return true;
                return false;
            }
            if (node is MasterDetailPage md) return AppendPath(md.Detail, target, names);
            return false;
        }
    }
}
