// Part of the Xamarin.Forms.Platform.Android stand-in: FormsAppCompatActivity.LoadApplication, the
// headless platform under the loaded Application (pages shown get their platform enabled and their
// Appearing sent, as a phone does) and the renderers: for each element on the shown pages whose
// type an [assembly: ExportRenderer] names, it creates that renderer (with the activity as its
// Context), sets its Element and Control, and forwards the element's PropertyChanged to
// OnElementPropertyChanged. Platform.GetRenderer exposes them to tests.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Xamarin.Forms.Application _application;

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            // Unlike Xamarin.Forms, whose LoadApplication builds the native view hierarchy and
            // sets it as the activity's content, this only makes the application current and
            // attaches the headless Platform, so nothing is drawn.
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.Current = application;
            Platform.Attach(application, this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            _application?.SendStart();
        }
    }

    /// <summary>
    /// The Xamarin.Forms interface has many more members, such as the native View and the
    /// ElementChanged event; only Element and SetElement exist here.
    /// </summary>
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer
        where TView : View where TNativeView : class
    {
        protected ViewRenderer(global::Android.Content.Context context) { Context = context; }

        protected global::Android.Content.Context Context { get; }
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            if (Element != null) Element.PropertyChanged -= OnPropertyChanged;
            Element = (TView)element;
            // The control is created here, on the first SetElement, and is kept on later calls. In
            // Xamarin.Forms a renderer creates its control itself, usually in an OnElementChanged
            // override. This stub has no OnElementChanged, so code that relies on that override
            // never runs.
            if (Control == null) Control = CreateNativeControl();
            if (Element != null) Element.PropertyChanged += OnPropertyChanged;
        }

        protected abstract TNativeView CreateNativeControl();

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);
    }

    public class WebViewRenderer : ViewRenderer<Xamarin.Forms.WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(global::Android.Content.Context context) : base(context) { }

        /// <summary>
        /// Only a bare native WebView is created, and the element's Source is never loaded into it.
        /// The Xamarin.Forms WebViewRenderer loads the Source into its control.
        /// </summary>
        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);
    }

    public static class Platform
    {
        static readonly object _gate = new object();
        static readonly Dictionary<VisualElement, IVisualElementRenderer> _renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        static readonly Dictionary<Assembly, (Type Element, Type Renderer)[]> _exports = new Dictionary<Assembly, (Type, Type)[]>();
        static readonly PropertyInfo IsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        static Xamarin.Forms.Application _app;
        static global::Android.Content.Context _context;
        static Page _mainPage;

        /// <summary>The renderer created for the element, or null.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            lock (_gate) return element != null && _renderers.TryGetValue(element, out var r) ? r : null;
        }

        internal static void Attach(Xamarin.Forms.Application app, global::Android.Content.Context context)
        {
            lock (_gate)
            {
                if (_app != null && _app != app)
                {
                    _app.PropertyChanged -= OnAppPropertyChanged;
                    _app.PageAppearing -= OnPageAppearing;
                    _app.DescendantAdded -= OnDescendantAdded;
                    _app.DescendantRemoved -= OnDescendantRemoved;
                    _app.ModalPushed -= OnModalPushed;
                    _app.ModalPopped -= OnModalPopped;
                    foreach (var r in _renderers.Values) r.SetElement(null);
                    _renderers.Clear();
                    _mainPage = null;
                }
                _context = context;
                if (_app == app) return;
                _app = app;
                app.PropertyChanged += OnAppPropertyChanged;
                app.PageAppearing += OnPageAppearing;
                app.DescendantAdded += OnDescendantAdded;
                app.DescendantRemoved += OnDescendantRemoved;
                app.ModalPushed += OnModalPushed;
                app.ModalPopped += OnModalPopped;
            }
            ShowMainPage(app.MainPage);
        }

        static void OnAppPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage)) ShowMainPage(((Xamarin.Forms.Application)sender).MainPage);
        }

        // As a phone sets a new root page: the old one disappears, the new one is set up and appears.
        static void ShowMainPage(Page page)
        {
            var old = _mainPage;
            if (old == page) return;
            _mainPage = page;
            if (old != null)
            {
                ((IPageController)old).SendDisappearing();
                Release(old);
            }
            if (page == null) return;
            SetUp(page);
            // It appears once the main thread is done with what it is doing, if still shown
            // (Forms ignores a repeated Appearing, so navigation may send it too).
            MainThread.Post(() => { if (_mainPage == page) ((IPageController)page).SendAppearing(); });
        }

        static void OnModalPushed(object sender, ModalPushedEventArgs e)
        {
            var modal = e.Modal;
            SetUp(modal);
            MainThread.Post(() =>
            {
                if (_app?.MainPage?.Navigation.ModalStack.Contains(modal) == true) ((IPageController)modal).SendAppearing();
            });
        }

        static void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            ((IPageController)e.Modal).SendDisappearing();
            Release(e.Modal);
        }

        static void OnPageAppearing(object sender, Page page) => SetUp(page);

        static void OnDescendantAdded(object sender, ElementEventArgs e) => SetUp(e.Element);

        static void OnDescendantRemoved(object sender, ElementEventArgs e) => Release(e.Element);

        // Enables the platform of every page in the tree (so Page.DisplayAlert reaches PhoneDialogs)
        // and creates the exported renderers of its elements.
        static void SetUp(Element root)
        {
            foreach (var element in Tree(root))
            {
                if (element is Page page && !(bool)IsPlatformEnabled.GetValue(page)) IsPlatformEnabled.SetValue(page, true);
                if (element is VisualElement visual) EnsureRenderer(visual);
            }
        }

        static void Release(Element root)
        {
            foreach (var element in Tree(root).OfType<VisualElement>())
                lock (_gate)
                    if (_renderers.TryGetValue(element, out var renderer))
                    {
                        renderer.SetElement(null);
                        _renderers.Remove(element);
                    }
        }

        static void EnsureRenderer(VisualElement element)
        {
            lock (_gate)
            {
                if (_renderers.ContainsKey(element)) return;
                var rendererType = FindRenderer(element.GetType());
                if (rendererType == null) return;
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, _context ?? global::Android.App.Application.Context);
                renderer.SetElement(element);
                _renderers[element] = renderer;
            }
        }

        static IEnumerable<Element> Tree(Element root)
        {
            if (root == null) yield break;
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren.ToArray())
                foreach (var e in Tree(child)) yield return e;
        }

        // The renderer that an [assembly: ExportRenderer] names for the type or its nearest base type.
        static Type FindRenderer(Type elementType)
        {
            var exports = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Exports).ToArray();
            for (var t = elementType; t != null && t != typeof(object); t = t.BaseType)
            {
                var match = exports.FirstOrDefault(x => x.Element == t);
                if (match.Renderer != null) return match.Renderer;
            }
            return null;
        }

        static (Type Element, Type Renderer)[] Exports(Assembly assembly)
        {
            if (_exports.TryGetValue(assembly, out var found)) return found;
            try
            {
                found = assembly.IsDynamic ? new (Type, Type)[0]
                    : assembly.GetCustomAttributes<ExportRendererAttribute>().Select(a => (a.ElementType, a.RendererType)).ToArray();
            }
            catch (Exception) { found = new (Type, Type)[0]; }
            return _exports[assembly] = found;
        }
    }
}
