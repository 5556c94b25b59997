/*
 * Drives the task-briefing flow end to end against the test server: signing in, downloading a
 * brief, starting it, collecting employee signatures and sending the finished brief. The private
 * steps chain in a fixed order. StartBrief returns a started brief page, and CompleteBrief moves
 * on to the first signature page. Add and AddAnother then alternate between the signature page and
 * the signature list, and CompletedBy signs off and sends. Each step runs a command through OnMain
 * and then polls with WaitFor until the view models or local services show the expected state. The
 * tests then compare what the server's Store received with what the local tables still hold, also
 * while the server is stopped.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Prism;
using SignaturePad.Forms;
using VelneTia.Mobile;
using VelneTia.Mobile.Services;
using VelneTia.Mobile.ViewModels;
using VelneTia.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZXing.Mobile;

namespace VelneTia.Tests
{
    public class BriefingTests : AppTest
    {
        public BriefingTests(ServerFixture fixture) : base(fixture) { }



        /// <summary>Where the app saves a PDF for its viewer (Personal/PDF).</summary>
        static string Pdf(string name) => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "PDF", name);


        /// <summary>Signs in, opens Briefings, downloads the scaffolding brief, opens and starts it.</summary>
        async Task<TaskBriefPageViewModel> StartBrief()
        {
            // The briefing list must be reached after sign-in, so every test that starts a brief
            // goes through this step first.
            await SignIn();
            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/TaskBriefs"));
            var list = await Vm<TaskBriefsPageViewModel>();
            // Waits for both the two listed briefs and the three locally stored employees, because
            // the signature pages later search and scan against those employees.
            await WaitFor(() => list.TaskBriefs?.Count == 2 && Resolve<IEmployeeService>().GetEmployees().Result.Count == 3);
            // Brief 1 is the one whose server content is Store.SignableBriefs[0], which is
            // compared with the saved PDF below.
            var brief = list.TaskBriefs.Single(b => b.Id == 1);
            await OnMain(() => list.TaskBriefDownloadCommand.Execute(brief));
            await WaitFor(() => brief.Downloaded);
            // The download must have stored a non-empty document locally before the brief is
            // opened from the device.
            Assert.NotEmpty(Resolve<ITaskBriefApiDocumentService>().GetByTaskBriefId(1).Result.Document);
            await OnMain(() => list.TaskBriefSelectedCommand.Execute(brief));
            var page = await Vm<TaskBriefPageViewModel>();
            // A set FileName with IsBusy false means the page has finished writing the PDF under
            // the Pdf folder.
            await WaitFor(() => page.FileName != null && !page.IsBusy);
            // Byte-for-byte equality proves the app saved exactly what the server served.
            Assert.Equal(Store.SignableBriefs[0].Content, File.ReadAllBytes(Pdf(page.FileName)));
            await OnMain(() => page.StartCommand.Execute());
            // Starting creates a local task-brief record for id 1; the sending tests later expect
            // that record to be removed again.
            await WaitFor(() => page.Started && Resolve<ITaskBriefService>().GetTaskBriefByTaskBriefId(1).Result != null);
            return page;
        }

        /// <summary>Completes the brief page (Yes) and lands on the first signature page.</summary>
        async Task<TaskBriefCompletePageViewModel> CompleteBrief(TaskBriefPageViewModel page)
        {
            // Completing the brief page first raises a confirmation prompt, which the harness
            // answers before the signature page appears.
            await OnMain(() => page.CompleteCommand.Execute());
            await WaitForAlert("Do you wish to complete this briefing?");
            return await Vm<TaskBriefCompletePageViewModel>();
        }

        /// <summary>Signs the pad and adds; back on the signature list showing count signatures.</summary>
        async Task<TaskBriefCompleteListPageViewModel> Add(TaskBriefCompletePageViewModel complete, int count)
        {
            // The pad must hold a drawing before Add, otherwise Add raises the "Please enter an
            // employee and signature." alert.
            await Sign();
            await OnMain(() => complete.AddCommand.Execute());
            var list = await Vm<TaskBriefCompleteListPageViewModel>();
            // count is the running total on the list, not the number added by this call: 1, then
            // 2, then 3 in the first test.
            await WaitFor(() => list.EmployeeSignatures?.Count == count);
            return list;
        }

        /// <summary>
        /// From the signature list, opens a fresh signature page and waits until its three
        /// employees have loaded, so that searches and scans have data to match.
        /// </summary>
        async Task<TaskBriefCompletePageViewModel> AddAnother(TaskBriefCompleteListPageViewModel list)
        {
            await OnMain(() => list.AddCommand.Execute());
            var complete = await Vm<TaskBriefCompletePageViewModel>();
            await WaitFor(() => complete.Employees?.Count == 3);
            return complete;
        }

        /// <summary>Complete on the list, then the completed-by signature (Yes): sent, back on the briefings.</summary>
        async Task CompletedBy(TaskBriefCompleteListPageViewModel list)
        {
            await OnMain(() => list.CompleteCommand.Execute());
            var by = await Vm<CompletedBySignaturePageViewModel>();
            // The completed-by page fills in the signed-in user's name, Sam Carter, before it can
            // be signed.
            await WaitFor(() => by.FirstName == "Sam" && by.Surname == "Carter");
            await Sign();
            await OnMain(() => by.CompleteCommand.Execute());
            await WaitForAlert("Do you wish to complete this document?");
            // The flow ends on the briefing list whether or not the send reached the server, which
            // the offline test relies on.
            await WaitFor(() => Shown is TaskBriefsPage);
        }

        [Fact]
        public async Task BriefIsSignedBySearchedScannedAndTypedEmployeesAndSent()
        {
            // Three signers are added in three ways: picked from a name search, found by a scanned
            // card, and typed by hand.
            var complete = await CompleteBrief(await StartBrief());
            await WaitFor(() => complete.Employees?.Count == 3);
            // The partial text "smi" matches a single employee, so exactly one suggestion is
            // shown.
            await OnMain(() => complete.EmployeeSearch = "smi");
            Assert.True(complete.ShowSuggestedEmployees);
            // Picking the suggestion copies the employee's name and CSCS number into the page
            // fields.
            await OnMain(() => complete.SuggestedEmployeeClickedCommand.Execute(complete.SuggestedEmployees.Single()));
            Assert.Equal(("John", "Smith", "CSCS100001"), (complete.FirstName, complete.Surname, complete.Cscs));
            var list = await Add(complete, 1);

            complete = await AddAnother(list);
            // NextScanText sets the text the scanner returns on its next scan; "EMP0002" matches
            // employee 2.
            MobileBarcodeScanner.NextScanText = "EMP0002";
            await OnMain(() => complete.ScanCommand.Execute());
            await WaitFor(() => complete.Employee?.Id == 2 && complete.FirstName == "Priya");
            list = await Add(complete, 2);

            complete = await AddAnother(list);
            // A hand-typed signer has no employee, so it is sent with a null EmployeeId.
            await OnMain(() => { complete.FirstName = "Dan"; complete.Surname = "Visitor"; complete.Cscs = "CSCS999"; });
            list = await Add(complete, 3);

            await CompletedBy(list);
            await WaitFor(() => Store.SignableBriefInstances.Count == 1);
            var sent = Store.SignableBriefInstances.Single();
            Assert.Equal(1, sent.SignableBriefId);
            Assert.True(sent.StartDateTime <= sent.EndDateTime && sent.EndDateTime <= System.DateTime.UtcNow);
            // Signatures are sent in the order they were added, with the completed-by signature
            // last and the only one flagged CompletedBy.
            Assert.Equal(new (int?, string, bool)[] { (1, "John", false), (2, "Priya", false), (null, "Dan", false), (null, "Sam", true) },
                sent.SignableBriefSignatures.Select(s => (s.EmployeeId, s.Forename, s.CompletedBy)).ToArray());
            Assert.Equal("CSCS999", sent.SignableBriefSignatures[2].Cscs);
            // Every signature's image bytes start with the same leading byte, 0x89.
            Assert.All(sent.SignableBriefSignatures, s => Assert.Equal(0x89, s.FileBytes[0]));
            // After a successful send the local brief and its employee signatures are both
            // deleted.
            await WaitFor(() => Resolve<ITaskBriefService>().GetTaskBriefByTaskBriefId(1).Result == null
                && Resolve<IEmployeeSignatureService>().GetEmployeeSignaturesBySignableBriefId(1).Result.Count == 0);
        }

        [Fact]
        public async Task AddingWithoutEmployeeOrSignatureOrScanningAnUnknownCardAlerts()
        {
            var complete = await CompleteBrief(await StartBrief());
            await WaitFor(() => complete.Employees?.Count == 3);
            // Signed, but only a first name and surname typed (no CSCS).
            await OnMain(() => { complete.FirstName = "Dan"; complete.Surname = "Visitor"; });
            // Even with the pad signed, Add is refused because no CSCS number was typed for this
            // signer.
            await Sign();
            await OnMain(() => complete.AddCommand.Execute());
            await WaitForAlert("Please enter an employee and signature.");

            // An employee, but the pad cleared.
            PhoneDialogs.Clear();
            // Typing the full name "Tom Brown" picks employee 3 without a suggestion click; the
            // pad is then cleared through the SignaturePadView found on the shown page.
            await OnMain(() => { complete.EmployeeSearch = "Tom Brown"; Descendants(Shown).OfType<SignaturePadView>().Single().Clear(); });
            Assert.Equal(3, complete.Employee?.Id);
            await OnMain(() => complete.AddCommand.Execute());
            await WaitForAlert("Please enter an employee and signature.");

            MobileBarcodeScanner.NextScanText = "EMP9999";
            await OnMain(() => complete.ScanCommand.Execute());
            // An unmatched barcode raises an alert and leaves the signer fields as they were.
            await WaitForAlert("No employees match barcode.");
            Assert.IsType<TaskBriefCompletePage>(Shown);
            // None of the refused attempts wrote a signature for brief 1.
            Assert.Empty(await Resolve<IEmployeeSignatureService>().GetEmployeeSignaturesBySignableBriefId(1));
        }

        [Fact]
        public async Task BriefSentWhileTheApiIsDownStaysPendingAndSyncSendsItLater()
        {
            var complete = await CompleteBrief(await StartBrief());
            await WaitFor(() => complete.Employees?.Count == 3);
            await OnMain(() => complete.EmployeeSearch = "John Smith");
            var list = await Add(complete, 1);

            // The tokens are copied before the stop, so that the same session can be put back on
            // the server after it restarts.
            var tokens = Store.AccessTokens.ToList();
            await Fixture.Server.StopAsync();
            await CompletedBy(list);
            // With the server down, completing keeps the brief locally as pending, stamped with
            // PendingCreated.
            var first = (await Resolve<ITaskBriefService>().GetPendingTaskBriefs()).Single();
            Assert.True(first.Id == 1 && first.PendingCreated != null);
            // A retry that fails again keeps the first PendingCreated and moves LastTried on.
            await Resolve<ISyncService>().SyncPending();
            var again = (await Resolve<ITaskBriefService>().GetPendingTaskBriefs()).Single();
            Assert.True(again.PendingCreated == first.PendingCreated && again.LastTried > first.LastTried && again.End == first.End);

            // The server comes back (still knowing the app's session); Menu → Sync → Sync.
            await Fixture.RestartAsync();
            // Restoring the copied tokens lets the app's existing session be accepted by the
            // restarted server.
            Store.AccessTokens.AddRange(tokens);
            App.LastSynced = null;
            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/Sync"));
            var sync = await Vm<SyncPageViewModel>();
            // The Sync page lists the one pending item under the name "Task Brief".
            await WaitFor(() => sync.SyncItems?.Count == 1 && sync.SyncItems[0].Name == "Task Brief");
            await OnMain(() => sync.SyncCommand.Execute());
            // The sync is done once the server holds the instance and the page's pending list is
            // empty.
            await WaitFor(() => Store.SignableBriefInstances.Count == 1 && sync.SyncItems?.Count == 0);
            // Only the one employee signature and the completed-by signature were collected, so
            // only John and Sam are sent.
            Assert.Equal(new[] { "John", "Sam" }, Store.SignableBriefInstances[0].SignableBriefSignatures.Select(s => s.Forename));
            // The sent end time is the one recorded at completion, converted to UTC, not the time
            // of the later sync.
            Assert.Equal(first.End.ToUniversalTime(), Store.SignableBriefInstances[0].EndDateTime);
            Assert.Empty(await Resolve<IEmployeeSignatureService>().GetEmployeeSignaturesBySignableBriefId(1));
        }

        [Fact]
        public async Task DownloadedBriefStaysListedAndOpensFromTheDeviceWhileTheApiIsDown()
        {
            await SignIn();
            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/TaskBriefs"));
            var list = await Vm<TaskBriefsPageViewModel>();
            // Waits for IsBusy to drop so that the download below runs on a fully loaded list.
            await WaitFor(() => list.TaskBriefs?.Count == 2 && !list.IsBusy);
            // Only brief 2 is downloaded, so it is the only one the device can still show offline.
            await OnMain(() => list.TaskBriefDownloadCommand.Execute(list.TaskBriefs.Single(b => b.Id == 2)));
            await WaitFor(() => list.TaskBriefs.Single(b => b.Id == 2).Downloaded);

            await Fixture.Server.StopAsync();
            await OnMain(() => list.RefreshTaskBriefsCommand.Execute());
            // Refreshing with the server down leaves only the downloaded brief, so the list
            // shrinks from two rows to one.
            await WaitFor(() => list.TaskBriefs.Count == 1 && !list.IsBusy);
            var brief = list.TaskBriefs.Single();
            Assert.True(brief.Id == 2 && brief.Downloaded && brief.FileName == "Excavation task brief.pdf");
            await OnMain(() => list.TaskBriefSelectedCommand.Execute(brief));
            var page = await Vm<TaskBriefPageViewModel>();
            await WaitFor(() => page.FileName != null && !page.IsBusy);
            // The saved file is read back as text and must begin with the PDF header "%PDF".
            Assert.StartsWith("%PDF", File.ReadAllText(Pdf(page.FileName)));
            Assert.Contains("Excavation task brief", File.ReadAllText(Pdf(page.FileName)));

            // Removing the download: the row goes, and the brief is no longer marked downloaded.
            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/TaskBriefs"));
            // Navigating again reloads the list; the server is still down, so the same single row
            // is expected.
            list = await Vm<TaskBriefsPageViewModel>();
            await WaitFor(() => list.TaskBriefs?.Count == 1 && !list.IsBusy);
            brief = list.TaskBriefs.Single();
            await OnMain(() => list.TaskBriefDeleteDownloadCommand.Execute(brief));
            // The row's Downloaded flag clears and the local document for brief 2 is removed.
            await WaitFor(() => !brief.Downloaded && Resolve<ITaskBriefApiDocumentService>().GetByTaskBriefId(2).Result == null);
        }

        [Fact]
        public async Task ReopeningAStartedBriefContinuesItOrStartsANewOne()
        {
            var complete = await CompleteBrief(await StartBrief());
            await WaitFor(() => complete.Employees?.Count == 3);
            await OnMain(() => complete.EmployeeSearch = "John Smith");
            await Add(complete, 1);

            // Back to the briefings and open it again: Continue keeps it, and Complete goes to the list.
            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/TaskBriefs"));
            var briefs = await Vm<TaskBriefsPageViewModel>();
            await WaitFor(() => briefs.TaskBriefs?.Count == 2 && !briefs.IsBusy);
            // Selecting a brief that was already started asks whether to continue it instead of
            // opening it fresh.
            await OnMain(() => briefs.TaskBriefSelectedCommand.Execute(briefs.TaskBriefs.Single(b => b.Id == 1)));
            await WaitForAlert("Do you wish to continue the briefing?");
            var page = await Vm<TaskBriefPageViewModel>();
            await WaitFor(() => page.Started);
            // The continued brief already has a signature, and Complete here leads to the
            // signature list.
            await OnMain(() => page.CompleteCommand.Execute());
            var list = await Vm<TaskBriefCompleteListPageViewModel>();
            await WaitFor(() => list.EmployeeSignatures?.Count == 1);
            // Deleting a signature asks first: No keeps it, Yes removes it.
            PhoneDialogs.AlertAnswers.Enqueue(false);
            await OnMain(() => list.EmployeeSignatureSelectedCommand.Execute(list.EmployeeSignatures[0]));
            await WaitForAlert("Do you wish to delete this employee signature?");
            // After No, the signature is still stored locally.
            Assert.Single(await Resolve<IEmployeeSignatureService>().GetEmployeeSignaturesBySignableBriefId(1));
            // With no answer queued, the prompt is accepted and the signature is deleted.
            await OnMain(() => list.EmployeeSignatureSelectedCommand.Execute(list.EmployeeSignatures[0]));
            // An empty signature list shows its overlay.
            await WaitFor(() => list.EmployeeSignatures.Count == 0 && list.ShowOverlay);

            // Again, choosing New Briefing: the started brief and its signatures are gone.
            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/TaskBriefs"));
            briefs = await Vm<TaskBriefsPageViewModel>();
            await WaitFor(() => briefs.TaskBriefs?.Count == 2 && !briefs.IsBusy);
            // Earlier dialogs are cleared because the same continue prompt was already shown once
            // in this test.
            PhoneDialogs.Clear();
            // This time No is queued for the continue prompt, which discards the started brief and
            // starts a new one.
            PhoneDialogs.AlertAnswers.Enqueue(false);
            await OnMain(() => briefs.TaskBriefSelectedCommand.Execute(briefs.TaskBriefs.Single(b => b.Id == 1)));
            await WaitForAlert("Do you wish to continue the briefing?");
            await WaitFor(() => Resolve<ITaskBriefService>().GetTaskBriefByTaskBriefId(1).Result == null
                && Resolve<IEmployeeSignatureService>().GetEmployeeSignaturesBySignableBriefId(1).Result.Count == 0);
            // The reopened page is not started, because the previous start was discarded.
            Assert.False((await Vm<TaskBriefPageViewModel>()).Started);
        }
    }
}
