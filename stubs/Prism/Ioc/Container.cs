// Stand-in for Prism 7.0 (Prism.Core/Prism.Forms), written from the app's callers.
// Dependency injection is handed on to Microsoft.Extensions.DependencyInjection.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterSingleton<T>();
        /// <summary>Registers a page for navigation under <paramref name="name"/> (default: the type name);
        /// its view model is found by naming convention (Views.XPage → ViewModels.XPageViewModel).</summary>
        IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page;
    }

    public interface IContainerProvider
    {
        T Resolve<T>();
        object Resolve(Type type);
    }

    /// <summary>Fills a ServiceCollection while registering, then builds one provider from it.</summary>
    internal sealed class ContainerRegistry : IContainerRegistry, IContainerProvider
    {
        private readonly IServiceCollection _services = new ServiceCollection();
        private IServiceProvider _provider;

        internal NavigationRegistry Navigation { get; } = new NavigationRegistry();

        /// <summary>The application this container belongs to: its navigation acts on that app's pages.</summary>
        internal Application Application { get; set; }

        /// <summary>Pops under way that the navigation service itself started.</summary>
        internal int ServicePops { get; set; }

        internal IServiceProvider Provider
            => _provider ?? throw new InvalidOperationException("The container is not built yet: resolve after RegisterTypes has run.");

        internal void Build()
        {
            if (_provider != null) return;
            _services.AddSingleton<IContainerProvider>(this);
            _provider = _services.BuildServiceProvider();
        }

        private void EnsureOpen()
        {
            if (_provider != null) throw new InvalidOperationException("Registrations are closed once the container is built.");
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            EnsureOpen();
            _services.AddSingleton(typeof(TFrom), typeof(TTo));
            return this;
        }

        public IContainerRegistry RegisterSingleton<T>()
        {
            EnsureOpen();
            _services.AddSingleton(typeof(T));
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page
        {
            EnsureOpen();
            Navigation.Add(name ?? typeof(TView).Name, typeof(TView));
            return this;
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        /// <summary>A registered service, or a new instance of an unregistered concrete type
        /// built with constructor injection.</summary>
        public object Resolve(Type type) => ActivatorUtilities.GetServiceOrCreateInstance(Provider, type);
    }

    internal sealed class NavigationRegistry
    {
        internal sealed class Entry
        {
            public Type ViewType;
        }

        private readonly Dictionary<string, Entry> _byName = new Dictionary<string, Entry>(StringComparer.Ordinal);
        private readonly Dictionary<Type, string> _nameByType = new Dictionary<Type, string>();

        internal void Add(string name, Type view)
        {
            _byName[name] = new Entry { ViewType = view };
            if (!_nameByType.ContainsKey(view)) _nameByType[view] = name;
        }

        internal Entry Get(string name)
        {
            if (_byName.TryGetValue(name, out var entry)) return entry;
            throw new KeyNotFoundException($"No page is registered for navigation under the name '{name}'. Register it with RegisterForNavigation.");
        }

        internal string NameOf(Type viewType)
            => _nameByType.TryGetValue(viewType, out var name) ? name : viewType.Name;
    }
}
