/*
 * End-to-end tests of site reports against the test server. AddReport signs in, waits for the
 * sign-in sync, and adds a report from the Site Report list. Open taps a section on the report's
 * hub, and Back<T> returns to the previous page. The tests fill in each section, check the
 * required-field alerts, sign and submit, and then read what reached the server from Store. Other
 * tests cover refusing an empty report and confirming a delete, saving sections while the server
 * is down and sending them through the sync page, and which activities are still offered.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media;
using Prism.Events;
using SignaturePad.Forms;
using VelneTia.Mobile;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.ViewModels;
using VelneTia.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace VelneTia.Tests
{
    public class SiteReportTests : AppTest
    {
        public SiteReportTests(ServerFixture fixture) : base(fixture) { }



        /// <summary>Signs in and lets the sign-in's data sync finish (its last SyncEvent says Syncing=false),
        /// opens Site Report from the menu and adds a report: lands on its hub.</summary>
        async Task<(SiteReportListPageViewModel list, SiteReportPageViewModel hub)> AddReport()
        {
            await SignInAndSync();
            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/SiteReportList"));
            var list = await Vm<SiteReportListPageViewModel>();
            // The add command is only run once the list has loaded.
            await WaitFor(() => list.SiteReports != null);
            await OnMain(() => list.AddCommand.Execute());
            return (list, await Vm<SiteReportPageViewModel>());
        }

        /// <summary>Taps a section of the hub and returns its page's view model.</summary>
        async Task<T> Open<T>(SiteReportPageViewModel hub, string section) where T : class
        {
            // The section is named by its page's navigation key, and the call returns once that
            // page's view model is shown.
            await OnMain(() => hub.SectionSelectedCommand.Execute(section));
            return await Vm<T>();
        }

        /// <summary>The navigation bar's back arrow.</summary>
        async Task Back<T>() where T : class
        {
            // Waiting for T's view model makes the caller resume only when the earlier page is
            // back on screen.
            await Back();
            await Vm<T>();
        }


        [Fact]
        public async Task ReportWithEverySectionIsSignedSubmittedAndPublished()
        {
            var (list, hub) = await AddReport();

            var questions = await Open<SiteReportQuestionsPageViewModel>(hub, "SiteReportQuestions");
            // The server offers three questions; the test waits for them and for loading to end
            // before it edits the first one.
            await WaitFor(() => questions.Questions?.Count == 3 && !questions.IsBusy);
            var question = questions.Questions[0];
            // NextPhoto is called before each photo command; its return value is used further on
            // as a file path.
            NextPhoto();
            await OnMain(() =>
            {
                // The time is picked after TimeCommand and added with AddTimeCommand; the check
                // near the end expects 7:30 in the answer's Time.
                question.TimeCommand.Execute();
                question.SelectedTime = new TimeSpan(7, 30, 0);
                question.AddTimeCommand.Execute();
                question.Notes = "Gates locked, fence intact";
                question.PhotosCommand.Execute();
            });
            await WaitFor(() => question.ImageBytes != null && !question.IsBusy);
            // Location is set on the questions page, yet it ends up as the report's Location
            // ("Block A" below).
            await OnMain(() => { questions.Location = "Block A"; questions.SaveCommand.Execute(); });
            await Vm<SiteReportPageViewModel>();

            var activities = await Open<SiteReportActivityInstancesPageViewModel>(hub, "SiteReportActivityInstances");
            await WaitFor(() => activities.SiteReportActivityInstances != null && !activities.IsBusy);
            await OnMain(() => activities.AddCommand.Execute());
            var add = await Vm<AddSiteReportActivityPageViewModel>();
            await WaitFor(() => add.Activities?.Count == 2);
            await OnMain(() => add.SelectedCommand.Execute(add.Activities.Single(a => a.ActivityName == "Install formwork")));
            var activity = await Vm<SiteReportActivityInstancePageViewModel>();
            // Saving with nothing filled in gives the required-information alert; the second save,
            // with Actual and Reason set, goes through.
            await OnMain(() => activity.SaveCommand.Execute());
            await WaitForAlert("The following information is required.");
            await OnMain(() => { activity.Actual = 80; activity.Reason = "Rain stopped work at noon"; activity.SaveCommand.Execute(); });
            await WaitFor(() => Shown is SiteReportActivityInstancesPage && activities.SiteReportActivityInstances?.Count == 1);
            // The server's activity detail with id 1 already holds 80 at this point, before the
            // report is submitted.
            Assert.Equal(80, Store.ActivityDetails.Single(d => d.Id == 1).Actual);
            await Back<SiteReportPageViewModel>();

            var closeCalls = await Open<SiteReportCloseCallsPageViewModel>(hub, "SiteReportCloseCalls");
            await OnMain(() => closeCalls.AddCommand.Execute());
            var closeCall = await Vm<SiteReportCloseCallPageViewModel>();
            await WaitFor(() => closeCall.EventTypes?.Count == 3 && !closeCall.IsBusy);
            // A photo from the camera, then replaced on the photo page with another.
            NextPhoto();
            await OnMain(() => closeCall.PhotosCommand.Execute());
            await WaitFor(() => closeCall.ImageBytes != null && !closeCall.IsBusy);
            // NextPhoto returns a file path here; the extra byte gives this file bytes of its own,
            // so the close call's image on the server can be matched with it.
            var replacement = NextPhoto();
            File.AppendAllBytes(replacement, new byte[] { 0 });
            await OnMain(() => closeCall.PhotosCommand.Execute());
            var photo = await Vm<PhotoPageViewModel>();
            // Replacing the photo from the photo page brings the close call page back.
            await OnMain(() => photo.ReplaceCommand.Execute());
            await WaitFor(() => Shown is SiteReportCloseCallPage && !closeCall.IsBusy);
            await OnMain(() => closeCall.SaveCommand.Execute());
            // An empty save lists the seven missing fields, one per line, in this order.
            await WaitForAlert("Location\nEvent type\nDescription of events\nLighting conditions\nPossible consequences\nImmediate action\nSuggestions to prevent reoccurance");
            await OnMain(() =>
            {
                closeCall.Location = "Stair core";
                // "Near miss" and "Daylight" are expected on the server as EventTypeId 1 and
                // LightingCondition 0.
                closeCall.SelectedEventType = closeCall.EventTypes.Single(e => e.EventType == "Near miss");
                closeCall.DescriptionOfEvents = "Board fell from level 2";
                closeCall.LightingConditionCommand.Execute("Daylight");
                closeCall.PossibleConsequences = "Head injury";
                closeCall.ImmediateAction = "Area cordoned";
                closeCall.PreventReoccuranceSuggestions = "Toe boards on every lift";
                closeCall.SaveCommand.Execute();
            });
            await WaitFor(() => Shown is SiteReportCloseCallsPage && closeCalls.CloseCalls?.Count == 1);
            await Back<SiteReportPageViewModel>();

            var snags = await Open<SiteReportSnagsPageViewModel>(hub, "SiteReportSnags");
            await OnMain(() => snags.AddCommand.Execute());
            var snag = await Vm<SiteReportSnagPageViewModel>();
            await OnMain(() =>
            {
                snag.Location = "Level 3 east";
                snag.SnagDetail = "Cracked window pane";
                snag.ToBeClosedOutBy = "Glazier";
                // "High" is expected on the server as Priority 2.
                snag.PriorityCommand.Execute("High");
                snag.SaveCommand.Execute();
            });
            await WaitFor(() => Shown is SiteReportSnagsPage && snags.Snags?.Count == 1);
            await Back<SiteReportPageViewModel>();

            var resources = await Open<SiteReportResourcesPageViewModel>(hub, "SiteReportResources");
            await OnMain(() => resources.AddCommand.Execute());
            var resource = await Vm<SiteReportResourcePageViewModel>();
            await OnMain(() => { resource.Description = "Bricklayers"; resource.Reason = "One off sick"; resource.Planned = 4; resource.Actual = 3; resource.SaveCommand.Execute(); });
            await WaitFor(() => Shown is SiteReportResourcesPage && resources.Resources?.Count == 1);
            await Back<SiteReportPageViewModel>();

            var notes = await Open<SiteReportNotesPageViewModel>(hub, "SiteReportNotes");
            await OnMain(() => notes.AddCommand.Execute());
            var note = await Vm<SiteReportNotePageViewModel>();
            // Each round waits before i is incremented, so the lambda, which shares the loop
            // variable, still sees this round's count (1, then 2).
            for (var i = 1; i <= 2; i++)
            {
                NextPhoto();
                await OnMain(() => note.AddPhotoCommand.Execute());
                await WaitFor(() => note.PhotosTaken.Count == i && !note.IsBusy);
            }
            await OnMain(() => { note.NoteTitle = "Deliveries"; note.Notes = "Steel arrived late"; note.SaveCommand.Execute(); });
            await WaitFor(() => Shown is SiteReportNotesPage && notes.Notes?.Count == 1);
            await Back<SiteReportPageViewModel>();

            await OnMain(() => hub.SubmitCommand.Execute());
            var submit = await Vm<SiteReportSubmitPageViewModel>();
            // The submit page has loaded the signer's first name before the pad is signed.
            await WaitFor(() => submit.FirstName == "Sam");
            await Sign();
            await OnMain(() => submit.CompleteCommand.Execute());
            // The report is published only once its confirmation alert has been shown; the list
            // then shows it as published.
            await WaitForAlert("Do you wish to submit this document?");
            await WaitFor(() => Shown is SiteReportListPage && list.SiteReports?.SingleOrDefault()?.Published == true);

            var report = Store.SiteReports.Single();
            // Fields are compared as tuples: project 1, type 2 and the location set on the
            // questions page.
            Assert.Equal((1, 2, "Block A"), (report.ProjectId, report.Type, report.Location));
            Assert.NotEmpty(report.Signature);
            var answer = report.Answers.Single(a => a.QuestionText == "Was the site secure on arrival?");
            Assert.Equal((new TimeSpan(7, 30, 0), "Gates locked, fence intact"), (answer.Time, answer.Notes));
            Assert.NotEmpty(answer.Image);
            Assert.Equal(2, report.Notes.Single().Photos.Count(p => p.Photo?.Length > 0));
            Assert.Equal(new[] { 1 }, report.ActivityDetailIds);
            // After submission, the activity detail is linked to the report's server id.
            Assert.Equal(report.Id, Store.ActivityDetails.Single(d => d.Id == 1).SiteReportInstanceId);
            var posted = Store.Snags.Single(s => s.Detail == "Cracked window pane");
            Assert.Equal((2, "Glazier"), (posted.Priority, posted.ToBeClosedOutBy));
            Assert.Equal((1, 0, "Stair core"), (Store.CloseCalls[0].EventTypeId, Store.CloseCalls[0].LightingCondition, Store.CloseCalls[0].Location));
            Assert.Equal(File.ReadAllBytes(replacement), Store.CloseCalls[0].Image);
            Assert.Equal((4, 3, "Bricklayers"), (Store.Resources[0].Planned, Store.Resources[0].Actual, Store.Resources[0].Description));

            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/OpenSnags"));
            var open = await Vm<OpenSnagsPageViewModel>();
            // The snag posted with the report also appears in the Open Snags list.
            await WaitFor(() => open.Snags?.Any(s => s.Id == posted.Id) == true);
        }

        [Fact]
        public async Task EmptyReportIsRefusedOnceAndDeletingAsksFirst()
        {
            var (list, hub) = await AddReport();
            await OnMain(() => hub.SubmitCommand.Execute());
            await WaitForAlert("Site Report has not been completed");
            await WaitFor(() => !hub.IsBusy);
            await OnMain(() => hub.SubmitCommand.Execute());
            // The pause gives a second alert time to appear; only one is expected, and the hub
            // stays on screen.
            await Task.Delay(500);
            Assert.Single(PhoneDialogs.Shown, d => d.Message == "Site Report has not been completed");
            Assert.IsType<SiteReportPage>(Shown);

            await Back<SiteReportListPageViewModel>();
            await WaitFor(() => list.SiteReports.Count == 1);
            // The queued false answers the next alert, so this delete is cancelled and the report
            // stays.
            PhoneDialogs.AlertAnswers.Enqueue(false);
            await OnMain(() => list.DeleteSiteReportCommand.Execute(list.SiteReports[0]));
            await WaitForAlert("Are you sure you wish to delete this report?");
            await Task.Delay(500);
            Assert.Single(list.SiteReports);
            // With no answer queued, this second delete goes ahead and empties the list.
            await OnMain(() => list.DeleteSiteReportCommand.Execute(list.SiteReports[0]));
            await WaitFor(() => list.SiteReports.Count == 0 && !list.IsBusy);
        }

        [Fact]
        public async Task SectionsSavedOfflineArePendingAndSyncSendsThemBeforeTheirReport()
        {
            var (list, hub) = await AddReport();
            var closeCalls = await Open<SiteReportCloseCallsPageViewModel>(hub, "SiteReportCloseCalls");
            await OnMain(() => closeCalls.AddCommand.Execute());
            var closeCall = await Vm<SiteReportCloseCallPageViewModel>();
            await WaitFor(() => closeCall.EventTypes?.Count == 3 && !closeCall.IsBusy);

            // The access tokens are copied before the server stops and put back after it restarts.
            var tokens = Store.AccessTokens.ToList();
            await Fixture.Server.StopAsync();
            await OnMain(() =>
            {
                closeCall.Location = "Gate 2";
                closeCall.SelectedEventType = closeCall.EventTypes[0];
                closeCall.DescriptionOfEvents = "Reversing lorry";
                closeCall.LightingConditionCommand.Execute("Night");
                closeCall.PossibleConsequences = "Crush";
                closeCall.ImmediateAction = "Banksman posted";
                closeCall.PreventReoccuranceSuggestions = "One-way route";
                closeCall.SaveCommand.Execute();
            });
            // Saved offline, the close call is listed as Pending.
            await WaitFor(() => Shown is SiteReportCloseCallsPage && closeCalls.CloseCalls?.SingleOrDefault()?.Pending == true);
            await OnMain(() => closeCalls.CloseCallSelectedCommand.Execute(closeCalls.CloseCalls[0]));
            // The pending close call reopens with Published set, even though it has not reached
            // the server.
            Assert.True((await Vm<SiteReportCloseCallPageViewModel>()).Published);
            await Back<SiteReportCloseCallsPageViewModel>();
            await Back<SiteReportPageViewModel>();

            var snags = await Open<SiteReportSnagsPageViewModel>(hub, "SiteReportSnags");
            await OnMain(() => snags.AddCommand.Execute());
            var snag = await Vm<SiteReportSnagPageViewModel>();
            await OnMain(() => { snag.Location = "Roof"; snag.SnagDetail = "Loose flashing"; snag.ToBeClosedOutBy = "Roofer"; snag.PriorityCommand.Execute("Low"); snag.SaveCommand.Execute(); });
            await WaitFor(() => Shown is SiteReportSnagsPage && snags.Snags?.SingleOrDefault()?.Pending == true);
            await Back<SiteReportPageViewModel>();

            var resources = await Open<SiteReportResourcesPageViewModel>(hub, "SiteReportResources");
            await OnMain(() => resources.AddCommand.Execute());
            var resource = await Vm<SiteReportResourcePageViewModel>();
            // The resource is saved with Description and Reason only; Planned and Actual are left
            // unset.
            await OnMain(() => { resource.Description = "Crane"; resource.Reason = "Wind"; resource.SaveCommand.Execute(); });
            await WaitFor(() => Shown is SiteReportResourcesPage && resources.Resources?.SingleOrDefault()?.Pending == true);
            await Back<SiteReportPageViewModel>();

            var notes = await Open<SiteReportNotesPageViewModel>(hub, "SiteReportNotes");
            await OnMain(() => notes.AddCommand.Execute());
            var note = await Vm<SiteReportNotePageViewModel>();
            await OnMain(() => { note.NoteTitle = "Weather"; note.Notes = "High wind all day"; note.SaveCommand.Execute(); });
            await WaitFor(() => Shown is SiteReportNotesPage && notes.Notes?.Count == 1);
            await Back<SiteReportPageViewModel>();

            await OnMain(() => hub.SubmitCommand.Execute());
            var submit = await Vm<SiteReportSubmitPageViewModel>();
            await Sign();
            await OnMain(() => submit.CompleteCommand.Execute());
            await WaitFor(() => Shown is SiteReportListPage && list.SiteReports?.Count == 1 && !list.IsBusy);
            // Submitted offline, the report is kept on the list but not published.
            Assert.False(list.SiteReports[0].Published);

            // The server comes back (still knowing the app's session); Menu → Sync → Sync.
            await Fixture.RestartAsync();
            Store.AccessTokens.AddRange(tokens);
            App.LastSynced = null;
            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/Sync"));
            var sync = await Vm<SyncPageViewModel>();
            // Four items wait on the sync page before syncing; the wait ends when the server holds
            // the report and the queue is empty.
            await WaitFor(() => sync.SyncItems?.Count == 4);
            await OnMain(() => sync.SyncCommand.Execute());
            await WaitFor(() => Store.SiteReports.Count == 1 && sync.SyncItems?.Count == 0);

            var report = Store.SiteReports[0];
            // After the sync the server holds the report's note and one each of the close call,
            // resource and snag made offline.
            Assert.Equal("Weather", report.Notes.Single().Title);
            Assert.Single(Store.CloseCalls);
            Assert.Single(Store.Resources);
            Assert.Single(Store.Snags, s => s.Detail == "Loose flashing");

            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/SiteReportList"));
            list = await Vm<SiteReportListPageViewModel>();
            await WaitFor(() => list.SiteReports?.SingleOrDefault()?.Published == true);
            await OnMain(() => list.SiteReportSelectedCommand.Execute(list.SiteReports[0]));
            hub = await Vm<SiteReportPageViewModel>();
            Assert.True(hub.Published);
            // A published report opens on a hub whose page title ends with "(Readonly)".
            Assert.EndsWith("(Readonly)", Shown.Title);
        }

        [Fact]
        public async Task AnActivityOnTheReportIsNotOfferedAgainAndDeletingItZeroesItOnTheServer()
        {
            var (list, hub) = await AddReport();
            var activities = await Open<SiteReportActivityInstancesPageViewModel>(hub, "SiteReportActivityInstances");
            await WaitFor(() => activities.SiteReportActivityInstances != null && !activities.IsBusy);
            await OnMain(() => activities.AddCommand.Execute());
            var add = await Vm<AddSiteReportActivityPageViewModel>();
            await WaitFor(() => add.Activities?.Count == 2);
            await OnMain(() => add.SelectedCommand.Execute(add.Activities.Single(a => a.ActivityName == "Pour slab")));
            var activity = await Vm<SiteReportActivityInstancePageViewModel>();
            // A Reason of blanks counts as missing: the alert's message, trimmed, is just
            // "Reason".
            await OnMain(() => { activity.Actual = 40; activity.Reason = "   "; activity.SaveCommand.Execute(); });
            await WaitFor(() => PhoneDialogs.Shown.Any(d => d.Title == "The following information is required." && d.Message.Trim() == "Reason"));
            await OnMain(() => { activity.Reason = "Poured in one go"; activity.SaveCommand.Execute(); });
            await WaitFor(() => Shown is SiteReportActivityInstancesPage && activities.SiteReportActivityInstances?.Count == 1);
            // The server's activity detail with id 2 is updated as soon as the activity is saved.
            Assert.Equal((40m, "Poured in one go"), (Store.ActivityDetails.Single(d => d.Id == 2).Actual, Store.ActivityDetails.Single(d => d.Id == 2).Reason));

            await OnMain(() => activities.AddCommand.Execute());
            add = await Vm<AddSiteReportActivityPageViewModel>();
            await WaitFor(() => add.Activities != null && !add.IsBusy);
            // An activity already on the report is not offered again, so only the other one is
            // listed.
            Assert.Equal(new[] { "Install formwork" }, add.Activities.Select(a => a.ActivityName));
            await Back<SiteReportActivityInstancesPageViewModel>();
            await WaitFor(() => activities.SiteReportActivityInstances?.Count == 1 && !activities.IsBusy);

            await OnMain(() => activities.DeleteCommand.Execute(activities.SiteReportActivityInstances[0]));
            await WaitForAlert("Are you sure you wish to delete this activity?");
            await WaitFor(() => activities.SiteReportActivityInstances?.Count == 0 && !activities.IsBusy);
            // Deleting the activity from the report sets Actual to 0 and Reason to an empty string
            // on the server.
            Assert.Equal((0m, ""), (Store.ActivityDetails.Single(d => d.Id == 2).Actual, Store.ActivityDetails.Single(d => d.Id == 2).Reason));
        }
    }
}
