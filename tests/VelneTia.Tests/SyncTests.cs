/*
 * Tests of syncing between the app's local SQLite data and the stub API: sign-in filling the
 * reference tables, incremental versus full sync, the hold between syncs, and pending items the
 * API refuses. Each test changes the server's data in Store, through Change and Delete or directly
 * under Store.Lock. It then reads the result back through app services resolved from the
 * container. SyncAgain clears LastSynced and waits for SyncsDone to rise by exactly one, so each
 * call waits for one finished sync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Ioc;
using VelneTia.Mobile;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using VelneTia.Mobile.ViewModels;
using VelneTia.Stubs.ApiServer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace VelneTia.Tests
{
    public class SyncTests : AppTest
    {
        public SyncTests(ServerFixture fixture) : base(fixture) { }


        /// <summary>Lets the next sync run, as 30 s passing would, and runs the Sync page's command.</summary>
        async Task SyncAgain(SyncPageViewModel sync, bool full = false)
        {
            // The count is captured before anything runs, so the final wait counts only this sync.
            var done = SyncsDone;
            App.LastSynced = null;
            await WaitFor(() => sync.Available);
            await OnMain(() => (full ? sync.FullSyncCommand : sync.SyncCommand).Execute());
            await WaitFor(() => SyncsDone == done + 1);
        }

        /// <summary>
        /// Names are ordered by Id before joining, so the result does not depend on the order the
        /// service returns them in.
        /// </summary>
        static async Task<string> Sites() => string.Join(",", (await Resolve<ISiteService>().GetSites()).OrderBy(s => s.Id).Select(s => s.Name));

        /// <summary>Queues the close of an open snag, as a close made while the API could not be reached leaves it.</summary>
        static async Task QueueSnagClose(int id)
        {
            var snag = (await Resolve<ISnagService>().GetOpenSnags()).First(s => s.Id == id);
            snag.CloseDetail = "Fixed"; snag.ClosedOutBy = "Sam Carter"; snag.CloseDate = DateTime.UtcNow;
            // PendingCreated and LastTried start out equal.
            // AnItemTheApiRefusesStaysPendingWithItsFirstQueuedTime relies on this when it checks
            // that only LastTried moves.
            snag.Pending = true; snag.PendingCreated = snag.LastTried = DateTime.Now;
            await Resolve<ISnagService>().UpdateSnag(snag);
        }

        async Task<SyncPageViewModel> OpenSyncPage()
        {
            // The MasterDetailPage is searched for in the modal stack first and then as the main
            // page. Its BindingContext is the menu view model used for navigation.
            var menu = (MenuPageViewModel)MainThread.Invoke(() => Application.Current.MainPage.Navigation.ModalStack.Concat(new[] { Application.Current.MainPage }).First(p => p is MasterDetailPage).BindingContext);
            await OnMain(() => menu.NavigateCommand.Execute("NavigationPage/Sync"));
            return await Vm<SyncPageViewModel>();
        }

        [Fact]
        public async Task SignInFillsTheReferenceTables()
        {
            await SignInAndSync();

            Assert.Equal("Riverside Block A,Riverside Block B,Northgate Main Site", await Sites());
            Assert.Equal(new[] { 1, 2, 3 }, (await Resolve<ISiteReportQuestionService>().GetSiteReportQuestions()).Select(q => q.Id).OrderBy(i => i));
            Assert.Equal(new[] { 1, 2, 3 }, (await Resolve<ISiteReportEventTypeService>().GetEventTypes()).Select(e => e.Id).OrderBy(i => i));
            Assert.Equal(new[] { 1, 2 }, (await Resolve<ISiteReportActivityDetailService>().GetSiteReportDetailsForDate(DateTime.UtcNow)).Select(a => a.ActivityId).OrderBy(i => i));
            Assert.Equal(new[] { 1, 2 }, (await Resolve<ISnagService>().GetOpenSnags()).Select(s => s.Id).OrderBy(i => i));
            Assert.Equal(new[] { 1, 2, 3 }, (await Resolve<IEmailService>().GetAll()).Select(e => e.Id).OrderBy(i => i));
            Assert.Equal(new[] { 1, 2 }, (await Resolve<IDistributionListService>().GetAll()).Select(d => d.Id).OrderBy(i => i));
            Assert.Equal(new[] { 1, 2 }, (await Resolve<ISiteFormService>().GetSiteForms()).Select(f => f.Id).OrderBy(i => i));

            // An activity held locally from an earlier day gets today's row of its own.
            using (var db = new SQLite.SQLiteConnection(System.IO.Path.Combine(Home, "Library", "Databases", "VelneTiaDb.db3")))
            {
                var detail = db.Table<SiteReportActivityDetail>().Single(a => a.ActivityId == 1);
                // Moving the stored activity back one day leaves it without a row for today. After
                // the sync, today's list must contain it again.
                detail.Date = detail.Date.AddDays(-1);
                db.Update(detail);
            }
            await Resolve<ISiteReportActivityDetailService>().SyncSiteReportActivityDetails();
            Assert.Contains(await Resolve<ISiteReportActivityDetailService>().GetSiteReportDetailsForDate(DateTime.UtcNow), a => a.ActivityId == 1);

            // A brief added and deleted on the server since the last sync is not stored.
            var briefs = Resolve<ITaskBriefApiDocumentService>();
            await briefs.SyncTaskBriefApiDocuments();
            // The brief is added to the server after the first sync and already marked deleted, so
            // the second sync must not store it.
            lock (Store.Lock) Store.SignableBriefs.Add(new SignableBriefRow { Id = 3, ProjectId = 1, SignableBriefTypeId = 1, FileName = "Old brief.pdf", Deleted = true, DateTimeCreated = Store.Now });
            await briefs.SyncTaskBriefApiDocuments();
            Assert.Null(await briefs.GetByTaskBriefId(3));
        }

        [Fact]
        public async Task ASyncFetchesTheChangesSinceLastSyncedAndAFullSyncFetchesEverything()
        {
            await SignInAndSync();
            var sync = await OpenSyncPage();
            Store.SyncSlack = TimeSpan.Zero;
            Store.Change(Store.Sites[0], s => s.Name = "Riverside Block A (East)");
            Store.Delete(Store.Sites[1]);
            lock (Store.Lock) Store.Sites[2].Name = "Northgate Yard"; // changed without a stamp: no incremental read carries it

            // A sync whose site read fails (the API answers 500) leaves the changes to the next one.
            await Task.Delay(1100);
            var sites = Store.Sites;
            // With the site table removed, the site read fails and the sync ends without applying
            // the three changes.
            lock (Store.Lock) Store.Sites = null;
            await SyncAgain(sync);
            lock (Store.Lock) Store.Sites = sites;
            await SyncAgain(sync);
            // The incremental sync applies the stamped rename and delete but not the unstamped
            // rename of Northgate.
            Assert.Equal("Riverside Block A (East),Northgate Main Site", await Sites());

            await SyncAgain(sync, full: true);
            // The full sync reads every site, so the unstamped rename arrives too.
            Assert.Equal("Riverside Block A (East),Northgate Yard", await Sites());
        }

        [Fact]
        public async Task ASyncInsideTheDelayIsHeldBack()
        {
            await SignInAndSync();
            var sync = await OpenSyncPage();
            Store.Change(Store.Sites[0], s => s.Name = "Renamed");

            await WaitFor(() => sync.SyncAvailableTime != null);
            Assert.False(sync.Available);
            // The countdown must read between 1 and 30 seconds.
            Assert.Matches(@"^Sync available in ([1-9]|[12]\d|30) seconds$", sync.SyncAvailableTime);
            await OnMain(() => sync.SyncCommand.Execute());
            await Task.Delay(1000);
            // The only completed sync is the one from sign-in, so the Sync command inside the
            // delay did nothing and the rename did not arrive.
            Assert.Equal(1, SyncsDone);
            Assert.Equal("Riverside Block A,Riverside Block B,Northgate Main Site", await Sites());

            // Setting LastSynced to 29 seconds ago leaves about one second of the delay, well
            // inside the 5-second wait.
            App.LastSynced = DateTime.UtcNow.AddSeconds(-29);
            await WaitFor(() => sync.Available && sync.SyncAvailableTime == "Sync available", 5);
        }

        [Fact]
        public async Task AnItemTheApiRefusesStaysPendingWithItsFirstQueuedTime()
        {
            await SignInAndSync();
            await QueueSnagClose(1);
            await QueueSnagClose(2);
            lock (Store.Lock) Store.Snags.RemoveAll(s => s.Id == 2); // the API no longer knows snag 2: its close is refused
            var sync = await OpenSyncPage();
            await WaitFor(() => sync.SyncItems?.Count == 2);
            // The refused item is captured before the sync so its times can be compared
            // afterwards.
            var before = sync.SyncItems.Single(i => i.Name == "Open Snag SNAG 2 - 02/05/2024");

            await SyncAgain(sync);
            await WaitFor(() => sync.SyncItems.Count == 1);
            Assert.Equal(before.Name, sync.SyncItems[0].Name);
            // The queued time survives the failed attempt, and only LastTried moves forward.
            Assert.Equal(before.Created, sync.SyncItems[0].Created);
            Assert.True(sync.SyncItems[0].LastTried > before.LastTried);
            // Snag 1's close is accepted while snag 2's is refused; a refusal does not hold back
            // the other items.
            Assert.NotNull(Store.Snags.Single(s => s.Id == 1).CloseDate);
        }
    }
}
