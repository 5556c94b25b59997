/*
 * Starts the Android app: the launcher activity initialises Xamarin.Forms, then loads the shared
 * App with an initializer that registers the Android local storage and file helpers. Forms.Init
 * must run before LoadApplication.
 */
using Android.App;
using Android.OS;
using Prism;
using Prism.Ioc;
using VelneTia.Mobile.Droid.Helpers;
using VelneTia.Mobile.Helpers;
using Xamarin.Forms.Platform.Android;

namespace VelneTia.Mobile.Droid
{
    /// <summary>The app's only activity: starts Forms and loads the shared App.</summary>
    [Activity(Label = "VelneTia", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Forms needs this activity and its saved state before any Forms page can be shown.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App(new AndroidInitializer()));
        }
    }

    /// <summary>Registers the Android implementations of the app's platform services.</summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // As singletons, one instance serves every resolve for the app's lifetime.
            containerRegistry.RegisterSingleton<ILocalStorage, LocalStorage>();
            containerRegistry.RegisterSingleton<IFileHelper, FileHelper>();
        }
    }
}
