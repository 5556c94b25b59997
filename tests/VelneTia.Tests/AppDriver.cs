using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using VelneTia.Mobile;
using VelneTia.Mobile.Droid;
using VelneTia.Stubs.ApiServer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace VelneTia.Tests
{
    [CollectionDefinition("app", DisableParallelization = true)]
    public class AppCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>
    /// The API stand-in for the whole run, on one loopback port: the app reads VELNETIA_SERVER once.
    /// </summary>
    public sealed class ServerFixture : IAsyncLifetime
    {
        public StubServer Server { get; private set; }
        int _port;

        public async Task InitializeAsync()
        {
            Server = await StubServer.StartAsync();
            _port = new Uri(Server.Url).Port;
            Environment.SetEnvironmentVariable("VELNETIA_SERVER", Server.Url);
        }

        /// <summary>A fresh server with the seed data, on the same port.</summary>
        public async Task RestartAsync()
        {
            await Server.StopAsync();
            Server = await StubServer.StartAsync(_port);
        }

        public Task DisposeAsync() => Server.StopAsync();
    }

    /// <summary>
    /// Boots the app as a phone does, in its own home folder, and drives it as a user would.
    /// </summary>
    [Collection("app")]
    public abstract class AppTest : IAsyncLifetime
    {
        protected ServerFixture Fixture { get; }
        protected Store Store => Fixture.Server.Store;
        protected string Home { get; } = Path.Combine(Path.GetTempPath(), "velnetia-" + Guid.NewGuid().ToString("N"));

        protected AppTest(ServerFixture fixture) => Fixture = fixture;

        public virtual async Task InitializeAsync()
        {
            await Fixture.RestartAsync();
            Directory.CreateDirectory(Path.Combine(Home, ".config"));
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            App.LastSynced = null;
            App.LastTapped = null;
            App.Offline = false;
            // A new phone: no forced return to Login has happened yet.
            typeof(Mobile.ViewModels.ViewModelBase).GetProperty("ForceLoginDate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, DateTime.MinValue);
            PhoneDialogs.Clear();
            MainThread.ClearUnhandledExceptions();
            new MainActivity().PerformCreate();
            Resolve<Prism.Events.IEventAggregator>().GetEvent<Mobile.Events.SyncEvent>().Subscribe(p => { if (!p.Syncing) SyncsDone++; });
            await WaitFor(() => Shown is Mobile.Views.LoginPage);
        }

        public Task DisposeAsync() => Task.CompletedTask;

        /// <summary>Data syncs finished (the last SyncEvent of a run says Syncing=false).</summary>
        protected int SyncsDone;

        protected static T Resolve<T>() => ((App)Application.Current).Container.Resolve<T>();

        protected static Mobile.ViewModels.MenuPageViewModel Menu => (Mobile.ViewModels.MenuPageViewModel)MainThread.Invoke(() =>
            Application.Current.MainPage.Navigation.ModalStack.Concat(new[] { Application.Current.MainPage }).First(p => p is MasterDetailPage).BindingContext);

        protected static Page Shown => MainThread.Invoke(() => PageUtilities.GetCurrentPage(Application.Current.MainPage));

        /// <summary>The view model of the page shown, once it is a T.</summary>
        protected async Task<T> Vm<T>() where T : class
        {
            T vm = null;
            await WaitFor(() => (vm = MainThread.Invoke(() => Shown.BindingContext) as T) != null);
            return vm;
        }

        /// <summary>The navigation bar's back arrow, or the phone's back button on a modal page.</summary>
        protected static Task Back() => MainThread.InvokeAsync(() => Shown.Parent is NavigationPage bar && bar.Navigation.NavigationStack.Count > 1
            ? (Task)bar.PopAsync() : Application.Current.MainPage.Navigation.PopModalAsync());

        protected static Task OnMain(Action action) => MainThread.InvokeAsync(() => { action(); return Task.CompletedTask; });

        protected static async Task WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.Empty(MainThread.UnhandledExceptions);
                if (DateTime.UtcNow > until) throw new TimeoutException($"Still waiting; shown: {Shown?.GetType().Name}; dialogs: {string.Join(" | ", PhoneDialogs.Shown)}");
                await Task.Delay(50);
            }
        }

        protected static Task WaitForAlert(string text) => WaitFor(() => PhoneDialogs.Shown.Any(d => $"{d.Title} {d.Message}".Contains(text)));

        /// <summary>Signs the seed user in with email and password, sets the PIN and signs in with it.</summary>
        protected async Task SignIn(string email = "site.manager@example.com", string password = "Passw0rd!", string pin = "1234")
        {
            await Login(email, password);
            var setup = await Vm<Mobile.ViewModels.PinSetupPageViewModel>();
            await WaitFor(() => setup.IsPinStep1); // the pads show once the page has loaded the user
            await EnterPin(pin, 0);
            await EnterPin(pin, 1);
            await WaitFor(() => Shown is Mobile.Views.PinLoginPage);
            await EnterPin(pin, 0);
            await WaitFor(() => Shown is Mobile.Views.SitePackListPage);
        }

        /// <summary>Types the email and password on the Login page and taps Login. The page fills the
        /// email from the stored user once it has loaded; the typing is done after that, as a person's would.</summary>
        protected async Task Login(string email, string password)
        {
            var login = await Vm<Mobile.ViewModels.LoginPageViewModel>();
            do
            {
                await OnMain(() => { login.Email = email; login.Password = password; });
                await Task.Delay(200);
            }
            while (MainThread.Invoke(() => login.Email) != email);
            await OnMain(() => login.LoginCommand.Execute());
        }

        /// <summary>Signs in and lets the sign-in's data sync finish.</summary>
        protected async Task SignInAndSync()
        {
            var done = SyncsDone;
            await SignIn();
            await WaitFor(() => SyncsDone > done);
        }

        /// <summary>Draws a stroke on the signature pad of the page shown.</summary>
        protected static Task Sign() => OnMain(() => Descendants(Shown).OfType<SignaturePad.Forms.SignaturePadView>().Single().AddStroke(new Point(5, 5), new Point(40, 25), new Point(70, 10)));

        /// <summary>The camera or gallery hands back a real PNG (a seed image) next; returns its file.</summary>
        protected string NextPhoto()
        {
            var path = Path.Combine(Home, $"photo-{Guid.NewGuid():N}.png");
            File.WriteAllBytes(path, Store.Files["muster-plan.png"].Bytes());
            return Plugin.Media.CrossMedia.NextPhotoPath = path;
        }

        /// <summary>Types the PIN on the n-th PIN pad of the page shown.</summary>
        protected static Task EnterPin(string pin, int pad) => OnMain(() =>
            Shown.LogicalChildren.OfType<Element>().SelectMany(Descendants).OfType<FormsPinView.Core.PinView>().ElementAt(pad).EnterPin(pin));

        protected static System.Collections.Generic.IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));
    }
}
