/*
 * Drives the mobile app's sign-in flows end to end against a test server: credential login,
 * two-step PIN setup, forgot password, forgot PIN, switching projects, and PIN sign-in while the
 * server is stopped. Each test runs commands through OnMain and then waits for view-model or page
 * state with WaitFor instead of asserting at once, because the commands finish asynchronously and
 * navigate. The shared ServerFixture comes in through the constructor, and one test stops its
 * server partway through.
 */
using System.Linq;
using System.Threading.Tasks;
using VelneTia.Mobile;
using VelneTia.Mobile.ViewModels;
using VelneTia.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace VelneTia.Tests
{
    public class SignInTests : AppTest
    {
        /// <summary>
        /// The fixture goes to AppTest, which provides App, Menu, Shown, Store, Fixture and the
        /// helpers the tests call.
        /// </summary>
        public SignInTests(ServerFixture fixture) : base(fixture) { }

        [Fact]
        public async Task SignsInSetsPinAndLandsOnSitePackWithProjectInMenu()
        {
            await SignIn();

            Assert.Equal(1, App.ProjectId);
            Assert.False(App.Offline);
            Assert.Equal("Riverside Apartments", Menu.Project);
            Assert.Equal("Site Pack", Shown.Title);
        }

        [Fact]
        public async Task WrongPasswordShowsIncorrect()
        {
            await Login("site.manager@example.com", "nope");
            var login = await Vm<LoginPageViewModel>();
            // The message is set only after the login call returns, so the test waits for it and
            // then checks that the app is still on LoginPage.
            await WaitFor(() => login.ExceptionMessage == "Username or Password is incorrect");
            Assert.IsType<LoginPage>(Shown);
        }

        [Fact]
        public async Task SecondPinThatDiffersShowsIncorrectPin()
        {
            await Login("site.manager@example.com", "Passw0rd!");
            var setup = await Vm<PinSetupPageViewModel>();
            await WaitFor(() => setup.IsPinStep1);
            // EnterPin takes 0 for the first entry and 1 for the confirmation.
            await EnterPin("1234", 0);
            await EnterPin("9999", 1);
            await WaitFor(() => setup.ExceptionMessage == "Incorrect Pin Entered");
            // A confirmation that does not match sends the view model back to the first step
            // instead of moving on.
            Assert.True(setup.IsPinStep1);
        }

        [Fact]
        public async Task ForgotPasswordAlertsOnBlankAndSendsTheRequest()
        {
            var login = await Vm<LoginPageViewModel>();
            await OnMain(() => login.ForgotPasswordCommand.Execute());
            var forgot = await Vm<ForgotPasswordPageViewModel>();
            await OnMain(() => forgot.SubmitCommand.Execute());
            // A blank submit raises this alert. The second submit, with an email set, is the one
            // that must reach the server's store.
            await WaitForAlert("Please enter your email address");

            await OnMain(() => { forgot.Email = "foreman@example.com"; forgot.SubmitCommand.Execute(); });
            await WaitForAlert("You should receive an email to reset your password");
            Assert.Contains(Store.ForgotPasswordRequests, r => r.Email == "foreman@example.com");
        }

        [Fact]
        public async Task PinSignInFallsBackToOfflineWhenTheApiIsUnreachable()
        {
            await SignIn();
            await OnMain(() => Menu.NavigateCommand.Execute("Logout"));
            await WaitFor(() => Shown is PinLoginPage);
            // The server is stopped only after logout, so the PIN sign-in that follows is the call
            // that cannot reach the API.
            await Fixture.Server.StopAsync();
            await EnterPin("1234", 0);
            await WaitFor(() => Shown is SitePackListPage);
            Assert.True(App.Offline);
            // The refresh that got no reply keeps the token for when the API is back.
            Assert.False(string.IsNullOrEmpty(Resolve<Mobile.Services.IApiService>().GetRefreshToken()));
        }

        [Fact]
        public async Task UsePinBeforeAnySignInOpensPinSetupAndAnAdminSetsItsPinAsASupervisor()
        {
            var login = await Vm<LoginPageViewModel>();
            await OnMain(() => login.PinLoginCommand.Execute());
            await WaitFor(() => Shown is PinSetupPage);
            await Back();
            await WaitFor(() => Shown is LoginPage);

            // Setting the PIN keeps the server's Admin role as the Supervisor it signed in as.
            await Login("admin@example.com", "Passw0rd!");
            var setup = await Vm<PinSetupPageViewModel>();
            await WaitFor(() => setup.IsPinStep1);
            await EnterPin("1234", 0);
            await EnterPin("1234", 1);
            await WaitFor(() => Shown is PinLoginPage);
            // The app-level role and the stored current user's role are compared as one tuple, so
            // a wrong value in either one fails the test.
            Assert.Equal(("Supervisor", "Supervisor"), (App.Role, (await Resolve<Mobile.Services.IUserService>().GetCurrentUser()).Role));
        }

        [Fact]
        public async Task ForgotPinReturnsToLoginAndChoosingAProjectChangesIt()
        {
            await SignIn();
            var menu = Menu;
            await OnMain(() => menu.NavigateCommand.Execute("NavigationPage/Projects"));
            var projects = await Vm<ProjectsPageViewModel>();
            // The test waits for both projects to load before it picks one by Id, because First
            // would throw on a partly loaded list.
            await WaitFor(() => projects.Projects != null && projects.Projects.Count == 2);
            await OnMain(() => projects.ProjectSelectedCommand.Execute(projects.Projects.First(p => p.Id == 2)));
            // The app's project id and the menu header must both follow the selection.
            await WaitFor(() => App.ProjectId == 2 && menu.Project == "Northgate Office Block");

            await OnMain(() => menu.NavigateCommand.Execute("Logout"));
            await WaitFor(() => Shown is PinLoginPage);
            var pin = await Vm<PinLoginPageViewModel>();
            await OnMain(() => pin.ForgotPinCommand.Execute());
            await WaitFor(() => Shown is LoginPage);
        }
    }
}
