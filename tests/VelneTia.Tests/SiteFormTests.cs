/*
 * Exercises the site form workflow end to end. It opens Site Forms after a synced sign-in, adds a
 * form by searching the project's templates, and answers Yes/No/NA, photo, date/time, notes and
 * signature questions. It then submits, collects completion signatures and publishes to the test
 * server's store. The private helpers run in sequence: OpenSiteForms returns the list view model,
 * AddForm opens a form from that list, AnswerAndSubmit fills in what is required and lands on the
 * signature list, and AddSignature adds one named, drawn signature there. Assertions check both
 * the view models and what reached Store, including the pending state while the server is stopped
 * and the project filter.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media;
using SignaturePad.Forms;
using VelneTia.Mobile;
using VelneTia.Mobile.Services;
using VelneTia.Mobile.ViewModels;
using VelneTia.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace VelneTia.Tests
{
    public class SiteFormTests : AppTest
    {
        public SiteFormTests(ServerFixture fixture) : base(fixture) { }




        /// <summary>
        /// Reads the newest alert's message from the recorded dialogs. Last throws if no alert has
        /// been shown, so callers always wait for one before reading it.
        /// </summary>
        static string LastAlert => PhoneDialogs.Shown.Last(d => d.Kind == DialogKind.Alert).Message;

        /// <summary>Signs in, waits for the sign-in's sync to bring the forms and opens Site Forms from the menu.</summary>
        async Task<SiteFormInstancesPageViewModel> OpenSiteForms()
        {
            await SignInAndSync();
            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/SiteFormInstances"));
            var list = await Vm<SiteFormInstancesPageViewModel>();
            // Waiting for a list that is non-null and not busy makes sure loading has finished
            // before a caller runs AddCommand or selects an instance.
            await WaitFor(() => list.SiteFormInstances != null && !list.IsBusy);
            return list;
        }

        /// <summary>Add, search the project's forms by name and pick the one found: its questions are shown.</summary>
        async Task<SiteFormInstancePageViewModel> AddForm(SiteFormInstancesPageViewModel list, string search, int questions)
        {
            await OnMain(() => list.AddCommand.Execute());
            var add = await Vm<AddSiteFormPageViewModel>();
            // The helper expects the current project to offer exactly two forms, so the search
            // below runs over the full set.
            await WaitFor(() => add.SiteForms?.Count == 2);
            await OnMain(() => { add.Search = search; add.SearchCommand.Execute(); });
            // Single throws unless the search leaves exactly one form. Each search term must
            // therefore match just one name, in whatever case it is given, such as "INSPECTION" or
            // "daily".
            await OnMain(() => add.SiteFormSelectedCommand.Execute(add.SiteFormsSearched.Single()));
            var form = await Vm<SiteFormInstancePageViewModel>();
            // questions is the expected question count: 6 for the inspection form and 5 for the
            // others used here. The form is returned only once all of them are loaded.
            await WaitFor(() => form.SiteFormAnswerViewModels?.Count == questions && !form.IsBusy);
            return form;
        }

        /// <summary>
        /// Single throws if the question text is missing or repeated on the form.
        /// </summary>
        static SiteFormAnswerViewModel Answer(SiteFormInstancePageViewModel form, string question) =>
            form.SiteFormAnswerViewModels.Single(a => a.Question == question);

        /// <summary>On the signature list: Add, a name and a stroke, Add: back on the list holding count signatures.</summary>
        async Task AddSignature(SiteFormInstanceSignaturesPageViewModel signatures, string name, int count)
        {
            await OnMain(() => signatures.AddCommand.Execute());
            var signature = await Vm<SiteFormInstanceSignaturePageViewModel>();
            // The stroke is drawn before the name is set and Add runs.
            await Sign();
            await OnMain(() => { signature.Name = name; signature.AddCommand.Execute(); });
            // count is the list size expected after this add, so a second call passes 2.
            await WaitFor(() => Shown is SiteFormInstanceSignaturesPage && signatures.SiteFormInstanceSignatures?.Count == count && !signatures.IsBusy);
        }

        /// <summary>Answers what the form requires (Yes/No/NA, a named and drawn signature) and submits: on the signature list.</summary>
        async Task<SiteFormInstanceSignaturesPageViewModel> AnswerAndSubmit(SiteFormInstancePageViewModel form)
        {
            // Single requires the form to have exactly one signature question.
            var signed = form.SiteFormAnswerViewModels.Single(a => a.Signature);
            await OnMain(() =>
            {
                // Every Yes/No/NA question is answered Yes. On a reopened form this also replaces
                // earlier No answers.
                foreach (var answer in form.SiteFormAnswerViewModels.Where(a => a.YesNoNa))
                    answer.YesNoNaCheckedCommand.Execute("Yes");
                signed.SignatureName = "Pat Issuer";
                form.AddSignatureCommand.Execute(signed);
            });
            // Sign draws on the pad that AddSignatureCommand opened, and SaveSignatureCommand then
            // stores the drawing on the answer.
            await Sign();
            await OnMain(() => form.SaveSignatureCommand.Execute());
            // Submitting before the bytes are set would report the signature as missing.
            await WaitFor(() => signed.SignatureBytes != null);
            await OnMain(() => form.SubmitCommand.Execute());
            var signatures = await Vm<SiteFormInstanceSignaturesPageViewModel>();
            await WaitFor(() => signatures.SiteFormInstanceSignatures != null && !signatures.IsBusy);
            return signatures;
        }

        [Fact]
        public async Task FormIsFilledInSignedTwiceSubmittedPublishedAndDeleted()
        {
            var list = await OpenSiteForms();
            var form = await AddForm(list, "INSPECTION", 6);
            Assert.Equal("Daily Site Inspection v1", form.Title);

            var access = Answer(form, "Site access and egress clear?");
            var welfare = Answer(form, "Welfare facilities clean?");
            var time = Answer(form, "Time of inspection");
            var signOff = Answer(form, "Inspector sign-off");
            // The path NextPhoto returns is read back at the end to compare it with the photo
            // bytes sent for the welfare question.
            var photo = NextPhoto();
            await OnMain(() =>
            {
                form.Location = "Block A";
                access.YesNoNaCheckedCommand.Execute("Yes");
                access.NotesText = "Gate 2 clear";
                form.AddPhotoCommand.Execute(welfare);
                // ShowDateTimeCommand runs before Date and Time are set on the answer.
                time.ShowDateTimeCommand.Execute();
                time.Date = new DateTime(2024, 5, 1);
                time.Time = new TimeSpan(7, 45, 0);
                Answer(form, "Additional comments").NotesText = "Skip full";
                signOff.SignatureName = "Sam Site";
                form.AddSignatureCommand.Execute(signOff);
            });
            // The photo is added asynchronously, and the pad must be showing before Sign draws on
            // it.
            await WaitFor(() => welfare.PhotosAdded && form.ShowSignature);
            await Sign();
            await OnMain(() => form.SaveSignatureCommand.Execute());
            // Saving a drawn stroke sets non-empty bytes, closes the pad and changes the sign
            // button text to Re-sign.
            await WaitFor(() => signOff.SignatureBytes?.Length > 0 && !form.ShowSignature);
            Assert.Equal("Re-sign", signOff.SignCommandText);

            // The welfare question has a photo but no Yes/No/NA choice, so it is the only item
            // listed as missing.
            await OnMain(() => form.SubmitCommand.Execute());
            await WaitForAlert("The following information is required.");
            Assert.Equal("Welfare facilities clean?: Yes/No/Na", LastAlert.Trim());
            // Answering NA and submitting again moves on to the signature list.
            await OnMain(() => { welfare.YesNoNaCheckedCommand.Execute("NA"); form.SubmitCommand.Execute(); });

            var signatures = await Vm<SiteFormInstanceSignaturesPageViewModel>();
            await WaitFor(() => signatures.SiteFormInstanceSignatures != null && !signatures.IsBusy);
            // The overlay is showing while the signature list is still empty.
            Assert.True(signatures.ShowOverlay);
            await AddSignature(signatures, "Alex Foreman", 1);
            await AddSignature(signatures, "Jo Supervisor", 2);
            await OnMain(() => signatures.CompleteCommand.Execute());
            // Complete sends the form, and the list must then hold a single published instance.
            await WaitFor(() => Shown is SiteFormInstancesPage && list.SiteFormInstances?.SingleOrDefault()?.Published == true);

            // Store holds what the server received, and it must contain exactly one form instance.
            var sent = Store.FormInstances.Single();
            Assert.Equal((1, "Daily Site Inspection v1", 1, "Block A"), (sent.FormId, sent.FormName, sent.CompletedProjectId, sent.Location));
            Assert.Equal(new[] { "Alex Foreman", "Jo Supervisor" }, sent.Signatures.Select(s => s.Name));
            Assert.All(sent.Signatures, s => Assert.NotEmpty(s.Signature));
            // ToDictionary throws on a repeated question id. The asserts below map id 2 to access,
            // 3 to welfare, 4 to time, 5 to comments and 6 to the sign-off.
            var answers = sent.Answers.ToDictionary(a => a.QuestionId);
            Assert.Equal(6, answers.Count);
            // The Yes/No/NA answer carries its notes, and its Date stays null.
            Assert.Equal((true, "Gate 2 clear", null), (answers[2].Yes, answers[2].NotesText, answers[2].Date));
            Assert.True(answers[3].NA);
            // The sent photo bytes equal the contents of the file NextPhoto returned.
            Assert.Equal(File.ReadAllBytes(photo), answers[3].PhotosTaken.Single().Photo);
            Assert.Equal((new DateTime(2024, 5, 1), new TimeSpan(7, 45, 0)), (answers[4].Date, answers[4].Time));
            Assert.Equal("Skip full", answers[5].NotesText);
            Assert.Equal("Sam Site", answers[6].SignatureName);
            Assert.NotEmpty(answers[6].SignatureBytes);

            // The delete confirmation is accepted here, as the later wait for an empty list shows.
            await OnMain(() => list.DeleteSiteFormInstanceCommand.Execute(list.SiteFormInstances[0]));
            await WaitForAlert("Are you sure you wish to delete this form?");
            await WaitFor(() => list.SiteFormInstances.Count == 0 && !list.IsBusy);
            // The local service must also return no instances, not just the view model's list.
            // .Result blocks until the call completes.
            Assert.Empty(Resolve<ISiteFormService>().GetSiteFormInstances().Result);
        }

        [Fact]
        public async Task EveryMissingYesNoNaAndSignatureIsNamedInOneAlertAndOtherKindsAreOptional()
        {
            var form = await AddForm(await OpenSiteForms(), "dig", 5);
            await OnMain(() => form.SubmitCommand.Execute());
            await WaitForAlert("The following information is required.");
            // Each missing item is one line of the message, in question order. A signature
            // question adds two lines, one for the name and one for the drawing.
            Assert.Equal(new[] { "Drawings checked for services?: Yes/No/Na", "CAT scan completed?: Yes/No/Na", "Permit issuer: Signature Name", "Permit issuer: Signature" },
                LastAlert.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));

            // A blank name and a pad saved without a stroke are still missing.
            var issuer = Answer(form, "Permit issuer");
            await OnMain(() =>
            {
                Answer(form, "Drawings checked for services?").YesNoNaCheckedCommand.Execute("No");
                Answer(form, "CAT scan completed?").YesNoNaCheckedCommand.Execute("Yes");
                // A name made only of whitespace counts as missing.
                issuer.SignatureName = "   ";
                form.AddSignatureCommand.Execute(issuer);
                // Saving the pad with no stroke closes it but gives no signature.
                form.SaveSignatureCommand.Execute();
            });
            await WaitFor(() => !form.ShowSignature);
            await OnMain(() => form.SubmitCommand.Execute());
            // Counting alerts by title confirms a second alert was raised, rather than reading the
            // first one again.
            await WaitFor(() => PhoneDialogs.Shown.Count(d => d.Title == "The following information is required.") == 2);
            Assert.Equal("Permit issuer: Signature Name" + Environment.NewLine + "Permit issuer: Signature", LastAlert.Trim());
            Assert.IsType<SiteFormInstancePage>(Shown);
            // Nothing is sent to the server while required answers are missing.
            Assert.Empty(Store.FormInstances);
        }

        [Fact]
        public async Task CompletingNeedsTheSignaturesTheFormRequiresAndASignatureNeedsANameAndAStroke()
        {
            var list = await OpenSiteForms();
            var signatures = await AnswerAndSubmit(await AddForm(list, "Permit", 5));
            // The permit form requires two signatures, and the overlay text states that count.
            Assert.Equal("Please add 2 signature(s)...", signatures.OverlayText);
            await OnMain(() => signatures.CompleteCommand.Execute());
            await WaitForAlert("This form requires 2 signature(s).");

            await OnMain(() => signatures.AddCommand.Execute());
            var signature = await Vm<SiteFormInstanceSignaturePageViewModel>();
            // No stroke has been drawn yet, so the name on its own is refused.
            await OnMain(() => { signature.Name = "No Stroke"; signature.AddCommand.Execute(); });
            await WaitForAlert("Please enter a name and signature.");
            await WaitFor(() => !signature.IsBusy);
            await Sign();
            // With a stroke drawn, a whitespace-only name is still refused.
            await OnMain(() => { signature.Name = " "; signature.AddCommand.Execute(); });
            await WaitFor(() => PhoneDialogs.Shown.Count(d => d.Message == "Please enter a name and signature.") == 2 && !signature.IsBusy);
            await OnMain(() => { signature.Name = "Alex Foreman"; signature.AddCommand.Execute(); });
            await WaitFor(() => Shown is SiteFormInstanceSignaturesPage && signatures.SiteFormInstanceSignatures?.Count == 1 && !signatures.IsBusy);
            // The overlay hides once one signature exists, even though two are required to
            // complete.
            Assert.False(signatures.ShowOverlay);

            await OnMain(() => signatures.CompleteCommand.Execute());
            await WaitFor(() => PhoneDialogs.Shown.Count(d => d.Message == "This form requires 2 signature(s).") == 2);
            // Selecting a signature offers to delete it, and the deletion is confirmed here.
            await OnMain(() => signatures.SiteFormInstanceSignatureSelectedCommand.Execute(signatures.SiteFormInstanceSignatures[0]));
            await WaitForAlert("Do you wish to delete this signature?");
            await WaitFor(() => signatures.SiteFormInstanceSignatures.Count == 0 && !signatures.IsBusy);
            // A form that was refused at completion is never sent.
            Assert.Empty(Store.FormInstances);

            await AddSignature(signatures, "Jo Supervisor", 1);
            await AddSignature(signatures, "Sam Site", 2);
            await OnMain(() => signatures.CompleteCommand.Execute());
            await WaitFor(() => Shown is SiteFormInstancesPage && list.SiteFormInstances?.SingleOrDefault()?.Published == true);
            Assert.Equal(new[] { "Jo Supervisor", "Sam Site" }, Store.FormInstances.Single().Signatures.Select(s => s.Name));
        }

        [Fact]
        public async Task FormCompletedWhileTheApiIsUnreachableStaysPendingUntilItsSyncButtonSendsIt()
        {
            var list = await OpenSiteForms();
            var signatures = await AnswerAndSubmit(await AddForm(list, "Inspection", 6));
            await AddSignature(signatures, "Alex Foreman", 1);
            // The access tokens are copied so they can be put back into the store after the
            // restart below.
            var tokens = Store.AccessTokens.ToList();
            await Fixture.Server.StopAsync();
            await OnMain(() => signatures.CompleteCommand.Execute());
            // Completing while the server is stopped leaves the instance pending and not
            // published.
            await WaitFor(() => Shown is SiteFormInstancesPage && list.SiteFormInstances?.SingleOrDefault()?.Pending == true && !list.IsBusy);
            Assert.False(list.SiteFormInstances[0].Published);

            await OnMain(() => list.SiteFormInstanceSelectedCommand.Execute(list.SiteFormInstances[0]));
            var form = await Vm<SiteFormInstancePageViewModel>();
            await WaitFor(() => form.SiteFormAnswerViewModels?.Count == 6 && !form.IsBusy);
            Assert.True(form.SiteFormInstance.Pending);
            // A reopened pending form still shows its saved signature name.
            Assert.Equal("Pat Issuer", form.SiteFormAnswerViewModels.Single(a => a.Signature).SignatureName);

            // The API is back and still knows the session: the form's Sync button opens Sync, which sends it.
            await Fixture.RestartAsync();
            Store.AccessTokens.AddRange(tokens);
            App.LastSynced = null;
            await OnMain(() => form.SyncCommand.Execute());
            var sync = await Vm<SyncPageViewModel>();
            // Sync lists the pending form by its version name with "Form " in front.
            await WaitFor(() => sync.SyncItems?.SingleOrDefault()?.Name == "Form Daily Site Inspection v1");
            await OnMain(() => sync.SyncCommand.Execute());
            await WaitFor(() => sync.SyncItems.Count == 0);
            var sent = Store.FormInstances.Single();
            // The two Yes answers come from AnswerAndSubmit, because the inspection form has two
            // Yes/No/NA questions.
            Assert.Equal(("Alex Foreman", 2), (sent.Signatures.Single().Name, sent.Answers.Count(a => a.Yes)));

            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/SiteFormInstances"));
            list = await Vm<SiteFormInstancesPageViewModel>();
            await WaitFor(() => list.SiteFormInstances?.SingleOrDefault()?.Published == true);
            await OnMain(() => list.SiteFormInstanceSelectedCommand.Execute(list.SiteFormInstances[0]));
            form = await Vm<SiteFormInstancePageViewModel>();
            // Once published, the form reopens read-only, which shows in the title suffix.
            await WaitFor(() => form.Title == "Daily Site Inspection v1 - Readonly");
        }

        [Fact]
        public async Task SavedFormReopensWithItsAnswersAndAPhotoDeletedAfterConfirmingIsNotSent()
        {
            var list = await OpenSiteForms();
            var form = await AddForm(list, "Inspection", 6);
            var welfare = Answer(form, "Welfare facilities clean?");
            // Each pass prepares a photo and adds it, then waits for the count to reach i before
            // the next add.
            for (var i = 1; i <= 2; i++)
            {
                NextPhoto();
                await OnMain(() => form.AddPhotoCommand.Execute(welfare));
                await WaitFor(() => welfare.PhotosTaken.Count == i);
            }
            await OnMain(() =>
            {
                form.Location = "Yard";
                welfare.YesNoNaCheckedCommand.Execute("No");
                Answer(form, "Time of inspection").ShowDateTimeCommand.Execute();
                Answer(form, "Time of inspection").Time = new TimeSpan(16, 5, 0);
                Answer(form, "Additional comments").NotesText = "Bins overflowing";
                form.SaveCommand.Execute();
            });
            await WaitFor(() => Shown is SiteFormInstancesPage && list.SiteFormInstances?.Count == 1 && !list.IsBusy);
            // Save alone leaves the instance neither published nor pending.
            Assert.False(list.SiteFormInstances[0].Published || list.SiteFormInstances[0].Pending);

            await OnMain(() => list.SiteFormInstanceSelectedCommand.Execute(list.SiteFormInstances[0]));
            form = await Vm<SiteFormInstancePageViewModel>();
            await WaitFor(() => form.SiteFormAnswerViewModels?.Count == 6 && !form.IsBusy);
            welfare = Answer(form, "Welfare facilities clean?");
            Assert.Equal(("Yard", true, 2), (form.Location, welfare.No, welfare.PhotosTaken.Count));
            Assert.Equal(new TimeSpan(16, 5, 0), Answer(form, "Time of inspection").Time);
            Assert.Equal("Bins overflowing", Answer(form, "Additional comments").NotesText);

            // A false answer is queued so the next confirmation is declined.
            PhoneDialogs.AlertAnswers.Enqueue(false);
            await OnMain(() => form.DeletePhotoCommand.Execute(welfare.PhotosTaken[0]));
            await WaitForAlert("Are you sure you wish to delete this photo?");
            // A declined delete changes no state the test could wait on, so a fixed delay gives it
            // time to act before the count is checked.
            await Task.Delay(300);
            Assert.Equal(2, welfare.PhotosTaken.Count);
            // No answer is queued this time, so this delete goes through.
            await OnMain(() => form.DeletePhotoCommand.Execute(welfare.PhotosTaken[0]));
            await WaitFor(() => welfare.PhotosTaken.Count == 1);

            var signatures = await AnswerAndSubmit(form);
            await AddSignature(signatures, "Alex Foreman", 1);
            await OnMain(() => signatures.CompleteCommand.Execute());
            await WaitFor(() => Store.FormInstances.Count == 1);
            var answers = Store.FormInstances[0].Answers.ToDictionary(a => a.QuestionId);
            Assert.Equal(6, answers.Count);
            Assert.Equal("Yard", Store.FormInstances[0].Location);
            // Only the photo that remains is sent.
            Assert.Single(answers[3].PhotosTaken);
            Assert.Equal(new TimeSpan(16, 5, 0), answers[4].Time);
            Assert.Equal("Bins overflowing", answers[5].NotesText);
        }


        [Fact]
        public async Task TheListAndTheFormsOfferedFollowTheCurrentProject()
        {
            var list = await OpenSiteForms();
            var form = await AddForm(list, "daily", 6);
            // The form is saved without answers under project 1.
            await OnMain(() => form.SaveCommand.Execute());
            await WaitFor(() => Shown is SiteFormInstancesPage && list.SiteFormInstances?.Count == 1 && !list.IsBusy);

            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/Projects"));
            var projects = await Vm<ProjectsPageViewModel>();
            await WaitFor(() => projects.Projects?.Count == 2);
            await OnMain(() => projects.ProjectSelectedCommand.Execute(projects.Projects.Single(p => p.Id == 2)));
            await WaitFor(() => App.ProjectId == 2);
            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/SiteFormInstances"));
            list = await Vm<SiteFormInstancesPageViewModel>();
            // After the switch to project 2, none of project 1's instances are listed.
            await WaitFor(() => list.SiteFormInstances?.Count == 0 && !list.IsBusy);
            await OnMain(() => list.AddCommand.Execute());
            var add = await Vm<AddSiteFormPageViewModel>();
            await WaitFor(() => add.SiteForms != null && !add.IsBusy);
            // Project 2 offers only the inspection form.
            Assert.Equal(new[] { "Daily Site Inspection v1" }, add.SiteFormsSearched.Select(f => f.VersionName));
        }
    }
}
