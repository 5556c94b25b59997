// The start example: does here what Android does when the app is launched. It starts the API
// stand-in on a free loopback port (unless VELNETIA_SERVER names a server), creates MainActivity,
// calls OnCreate and prints the page shown. Given a seed user's email, password and a PIN, it goes
// on as a user would: signs in, sets the PIN, signs in with it, printing each page shown.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using VelneTia.Mobile.Droid;
using VelneTia.Mobile.ViewModels;
using VelneTia.Stubs.ApiServer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace VelneTia.Start
{
    public static class Program
    {
        static Page _last;

        public static async Task<int> Main(string[] args)
        {
            StubServer server = null;
            if (Environment.GetEnvironmentVariable("VELNETIA_SERVER") == null)
            {
                server = await StubServer.StartAsync();
                Environment.SetEnvironmentVariable("VELNETIA_SERVER", server.Url);
            }
            Console.WriteLine($"API: {Environment.GetEnvironmentVariable("VELNETIA_SERVER")}");

            // A fresh phone: the app's files go under a new home folder.
            var home = Path.Combine(Path.GetTempPath(), "velnetia-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, ".config"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));

            new MainActivity().PerformCreate();
            await Shown<VelneTia.Mobile.Views.LoginPage>();

            if (args.Length == 3)
            {
                var login = (LoginPageViewModel)MainThread.Invoke(() => Current().BindingContext);
                MainThread.Invoke(() => { login.Email = args[0]; login.Password = args[1]; login.LoginCommand.Execute(); });
                await Shown<VelneTia.Mobile.Views.PinSetupPage>();
                EnterPin(args[2], 0);
                EnterPin(args[2], 1);
                await Shown<VelneTia.Mobile.Views.PinLoginPage>();
                EnterPin(args[2], 0);
                await Shown<VelneTia.Mobile.Views.SitePackListPage>();
                var menu = MainThread.Invoke(() => Application.Current.MainPage.Navigation.ModalStack.Concat(new[] { Application.Current.MainPage }).OfType<MasterDetailPage>().First());
                Console.WriteLine($"Menu: {((MenuPageViewModel)MainThread.Invoke(() => menu.BindingContext)).Project}");
            }

            if (server != null) await server.StopAsync();
            return 0;
        }

        static Page Current() => MainThread.Invoke(() => PageUtilities.GetCurrentPage(Application.Current.MainPage));

        /// <summary>Prints each page shown until a T is, or the banner says why it is not.</summary>
        static async Task Shown<T>() where T : Page
        {
            for (var waited = 0; waited < 600; waited++)
            {
                var page = Current();
                if (page != _last)
                {
                    _last = page;
                    Console.WriteLine($"Shown: {page.GetType().Name} {page.Title}");
                }
                if (page is T) return;
                await Task.Delay(50);
            }
            var vm = MainThread.Invoke(() => Current().BindingContext) as ViewModelBase;
            throw new TimeoutException($"{typeof(T).Name} was not shown: {vm?.ExceptionMessage}");
        }

        /// <summary>Types the PIN on the n-th PIN pad of the page shown.</summary>
        static void EnterPin(string pin, int pad) => MainThread.Invoke(() =>
        {
            Console.WriteLine($"PIN entered on {Current().GetType().Name}");
            Descendants(Current()).OfType<FormsPinView.Core.PinView>().ElementAt(pad).EnterPin(pin);
        });

        static System.Collections.Generic.IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));
    }
}
