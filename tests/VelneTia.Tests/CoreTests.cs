/*
 * Checks app-wide rules under the feature flows: the tables in a fresh local SQLite file, the
 * newest LastSync record per type, the return to login when the session ends, and how a wrong PIN
 * and a change of user affect local data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using SQLite;
using VelneTia.Mobile.Events;
using VelneTia.Mobile;
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using VelneTia.Mobile.ViewModels;
using VelneTia.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace VelneTia.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the local tables, the last-synced dates, the user switch and
    /// the session's end.
    /// </summary>
    public class CoreTests : AppTest
    {
        public CoreTests(ServerFixture fixture) : base(fixture) { }

        [Fact]
        public async Task FreshFileGetsEveryTableAndLastSyncKeepsTheNewestPerType()
        {
            var lastSync = Resolve<ILastSyncService>();
            // Reads the table names straight from the app's database file through sqlite_master,
            // without going through the app's services.
            var tables = new SQLiteConnection(System.IO.Path.Combine(Home, "Library", "Databases", "VelneTiaDb.db3"))
                .Query<TableName>("select name from sqlite_master where type = 'table'").Select(t => t.name).ToList();
            Assert.Contains("User", tables);
            Assert.Contains("SiteReportSnag", tables);
            Assert.Contains("SiteFormInstanceAnswerPhoto", tables);

            await lastSync.UpdateLastSynced(LastSyncType.Site, new DateTime(2026, 1, 1));
            // Two Site updates are made; reading Site back must return the later one, 1 Feb, and
            // the Emails entry must not affect it.
            await lastSync.UpdateLastSynced(LastSyncType.Site, new DateTime(2026, 2, 1));
            await lastSync.UpdateLastSynced(LastSyncType.Emails, new DateTime(2026, 3, 1));
            Assert.Equal(new DateTime(2026, 2, 1), (await lastSync.GetLastSynced(LastSyncType.Site)).Synced);
            // Deleting all LastSync records clears every type, so Emails also reads back as null.
            await lastSync.DeleteAllLastSynced();
            Assert.Null(await lastSync.GetLastSynced(LastSyncType.Emails));
        }

        /// <summary>
        /// The lowercase property matches the "name" column returned by the sqlite_master query, so
        /// SQLite can map the rows.
        /// </summary>
        public class TableName { public string name { get; set; } }

        [Fact]
        public async Task ExpiredTokenReturnsToLoginWithoutThePin()
        {
            await SignIn();
            // Clearing the server's tokens under Store.Lock makes the server reject the app's
            // current token on its next call.
            lock (Store.Lock) Store.AccessTokens.Clear();
            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/OpenSnags"));
            await WaitFor(() => Shown is LoginPage);
            // The short delay checks that the app stays on the login page and does not move on to
            // the PIN page.
            await Task.Delay(500);
            Assert.IsType<LoginPage>(Shown);
            // The API's 401 while the app holds its token is thrown, not read as a result.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Resolve<IApiService>().Get<object>("Project"));
        }

        [Fact]
        public async Task WrongPinIsRefusedAndAnotherUserReplacesTheLocalData()
        {
            await SignInAndSync();
            Assert.Contains(await Resolve<ISnagService>().GetOpenSnags(), s => s.Id == 1);
            await OnMain(() => Menu.NavigateCommand.Execute("Logout"));
            await WaitFor(() => Shown is PinLoginPage);
            // The banner shows the error until the next reply from the API clears it.
            var errors = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // The subscription is set up before the wrong PIN is entered, so the error event it
            // raises is caught.
            Resolve<IEventAggregator>().GetEvent<ExceptionEvent>().Subscribe(e => errors.Enqueue(e.Message));
            await EnterPin("9999", 0);
            var pin = await Vm<PinLoginPageViewModel>();
            await WaitFor(() => errors.Contains("PIN incorrect"));
            Assert.IsType<PinLoginPage>(Shown);

            await OnMain(() => pin.ForgotPinCommand.Execute());
            await WaitFor(() => Shown is LoginPage);
            lock (Store.Lock) Store.DistributionLists.RemoveAll(d => d.Id == 2); // gone from the API since the last user's sync
            // Taking SyncsDone as a baseline lets the wait below detect the sync run for the new
            // user.
            var done = SyncsDone;
            App.LastSynced = null; // as 30 s passing would
            await SignIn("foreman@example.com", "Passw0rd!", "4321");
            await WaitFor(() => SyncsDone > done);
            // The new user's sync replaces the local distribution lists, so list 2 removed on the
            // server is gone locally too.
            Assert.Equal(new[] { 1 }, (await Resolve<IDistributionListService>().GetAll()).Select(d => d.Id));
            var user = await Resolve<IUserService>().GetCurrentUser();
            Assert.Equal("foreman@example.com", user.Email);
            Assert.Equal(new[] { 1 }, App.AssignedProjects);
            // The previous user's open snag 1 no longer appears after the data is replaced.
            Assert.DoesNotContain(await Resolve<ISnagService>().GetOpenSnags(), s => s.Id == 1);
        }
    }
}
