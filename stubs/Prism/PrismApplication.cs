// Stand-in for Prism 7.0 (Prism.Forms), written from the app's callers.
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>Base of the App: fills the container (platform first, then the app), builds it,
    /// then calls OnInitialized, where the app navigates to its first page.</summary>
    public abstract class PrismApplication : Application
    {
        private readonly ContainerRegistry _container;

        protected PrismApplication(IPlatformInitializer initializer = null)
        {
            _container = new ContainerRegistry { Application = this };
            _container.RegisterSingleton<IEventAggregator, EventAggregator>();
            _container.RegisterSingleton<IPageDialogService, PageDialogService>();
            initializer?.RegisterTypes(_container);
            RegisterTypes(_container);
            _container.Build();
            var navigationService = new PageNavigationService(_container, null);
            NavigationService = navigationService;
            ModalPopped += (sender, e) => navigationService.OnPopped(e.Modal);
            OnInitialized();
        }

        /// <summary>Navigation not tied to a page: every path, relative or absolute, replaces MainPage.</summary>
        public INavigationService NavigationService { get; }

        public IContainerProvider Container => _container;

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
