/*
 * Drives the Daily Risk Assessment screens through their view models against the test server. A
 * DRA is started from the list, then site details, Part A, Part B and signatures are filled in,
 * and it is sent and checked against what the server's Store received. The steps at the bottom
 * wrap the common moves. OpenList and StartWithSite reach the hub, Tap runs a command with a
 * section key, and ChooseSite, Questions, ControlMeasures, Pick and AddSignature fill in pages and
 * wait for them to settle. Each action runs through OnMain and is followed by WaitFor polling, and
 * local answers are read back through the document-answer service.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media;
using Prism.Navigation;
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
    public class DailyRiskAssessmentTests : AppTest
    {
        public DailyRiskAssessmentTests(ServerFixture fixture) : base(fixture) { }

        [Fact]
        public async Task StartsFillsInSignsAndSendsADailyRiskAssessment()
        {
            var list = await OpenList();
            // The new-DRA command asks for confirmation; once it is accepted, a DRA is created and
            // the hub opens.
            await OnMain(() => list.NewDailyRiskAssessmentCommand.Execute(null));
            await WaitForAlert("Would you like to start a new Daily Risk Assessment?");
            await Vm<DailyRiskAssessmentPageViewModel>();
            await Back();
            // Leaving the hub without filling anything in still leaves the new DRA open on the
            // list.
            await WaitFor(() => Shown is DailyRiskAssessmentListPage && list.DailyRiskAssessments?.Count == 1);
            await OnMain(() => list.NewDailyRiskAssessmentCommand.Execute(null));
            // A second DRA cannot be started while one is still open on the list.
            await WaitForAlert("Submit previous DRA before creating a new one");
            // Opening the listed DRA returns to its hub.
            await OnMain(() => list.DailyRiskAssessmentClickCommand.Execute(list.DailyRiskAssessments[0]));
            var hub = await Vm<DailyRiskAssessmentPageViewModel>();

            // Part A before the site details: alert, then the site details page.
            await Tap(hub.TapCommand, "A");
            // Each part is blocked until site details are saved; the alert is followed by the site
            // details page.
            await WaitForAlert("You must complete the site details section before moving on.");
            // Choosing two activities here makes both appear later on Part B's activities page and
            // in the sent DRA.
            await ChooseSite(await Vm<SiteDetailsandActivitiesPageViewModel>(), "Riverside Block A", "Scaffolding erection", "Brickwork");
            await Vm<DailyRiskAssessmentPageViewModel>();

            // Part A: site hazards with control measures and a hazard of one's own.
            await Tap(hub.TapCommand, "A");
            var partA = await Vm<DailyRiskAssessmentPartAPageViewModel>();
            await Tap(partA.TapCommand, "SiteHazards");
            // The site hazards page loads two stored questions.
            var hazards = await Questions(2);
            var uneven = Question(hazards, "Uneven ground");
            await OnMain(() => { uneven.YesCommand.Execute(); Question(hazards, "Overhead power lines").NACommand.Execute(); });
            // ShowControlMeasures targets the Uneven ground question; AddControlMeasures then
            // opens the control measure picker for it.
            await OnMain(() => { hazards.ShowControlMeasuresCommand.Execute(uneven); hazards.AddControlMeasuresCommand.Execute(); });
            var measures = await ControlMeasures();
            // A typed measure is added to the picker's list and is then ticked with a stored one,
            // giving the two measures checked below.
            await OnMain(() => { measures.NewControlMeasuresCommand.Execute(); measures.EnteredControlMeasure = "Matting laid"; measures.EnterControlMeasureCommand.Execute(); });
            await Pick(measures, "Exclusion zone set up", "Matting laid");
            await WaitFor(() => Shown is QuestionsPage && hazards.ControlMeasures?.Count == 2);
            // Control measures are saved to the question before the page itself is saved.
            await OnMain(() => hazards.SaveControlMeasuresCommand.Execute());
            // A hazard of one's own is added as a new question and answered No below.
            await OnMain(() => { hazards.AddCommand.Execute(); hazards.EnteredQuestion = "Loose materials"; hazards.EnterQuestionCommand.Execute(); });
            await OnMain(() => { Question(hazards, "Loose materials").NoCommand.Execute(); hazards.SaveCommand.Execute(); });
            await Vm<DailyRiskAssessmentPartAPageViewModel>();

            // PPE with a photo from the camera; the Photo button then shows it.
            await Tap(partA.TapCommand, "PPE");
            var ppe = await Questions(3);
            await OnMain(() => { foreach (var q in ppe.Questions) q.YesCommand.Execute(); });
            // NextPhoto sets the file the camera returns next; the path is kept so its bytes can
            // be compared with what is sent.
            var photo = NextPhoto();
            await OnMain(() => ppe.AddPhotoCommand.Execute());
            await WaitFor(() => Resolve<IPPEPhotoService>().GetPPEPhoto(ppe.DailyRiskAssessmentId).Result != null && !ppe.IsBusy);
            // Once a photo is stored, the same button shows it instead of taking another.
            await OnMain(() => ppe.AddPhotoCommand.Execute());
            await WaitFor(() => ppe.ShowPPEPhoto);
            // The shown image is loaded from the stored photo's file path.
            Assert.Equal(Resolve<IPPEPhotoService>().GetPPEPhoto(ppe.DailyRiskAssessmentId).Result.ImagePath, ((FileImageSource)ppe.PPEPhotoSource).File);
            await OnMain(() => { ppe.CloseAddPhotoCommand.Execute(); ppe.SaveCommand.Execute(); });
            await Vm<DailyRiskAssessmentPartAPageViewModel>();

            // Applicable hazards: working at height, with one of its two controls.
            await Tap(partA.TapCommand, "ApplicableHazards");
            var applicable = await Vm<ApplicableHazardsPageViewModel>();
            // Two applicable hazards are offered, each with its own controls.
            await WaitFor(() => applicable.ApplicableHazards?.Count == 2);
            var height = applicable.ApplicableHazards.Single(h => h.Name == "Working at Height");
            await OnMain(() => { applicable.ApplicableHazardSelectedCommand.Execute(height); applicable.ShowHazardsCommand.Execute(height); });
            // Only Harness inspected is ticked, so the other control, Scaffold tag checked, is
            // sent as No.
            await OnMain(() => { applicable.HazardSelectedCommand.Execute(height.DocumentQuestions.Single(q => q.Name == "Harness inspected")); applicable.BackCommand.Execute(); });
            // The title counts the ticked controls, here one.
            Assert.Equal("Controls (1)", height.HazardsTitle);
            await OnMain(() => applicable.SaveCommand.Execute());
            await Vm<DailyRiskAssessmentPartAPageViewModel>();
            await Back();

            // Part B: emergency arrangements; a document opens as an image.
            await Tap((await Vm<DailyRiskAssessmentPageViewModel>()).TapCommand, "B");
            var partB = await Vm<DailyRiskAssessmentPartBPageViewModel>();
            await Tap(partB.TapCommand, "EmergencyArrangements");
            var emergency = await Vm<EmergencyArrangementsPageViewModel>();
            // The page is ready when its single document and the first aiders have loaded.
            await WaitFor(() => emergency.EmergencyArrangementDocuments?.Count == 1 && emergency.FirstAiders != null && !emergency.IsBusy);
            await OnMain(() => emergency.SaveCommand.Execute());
            // Saving without a first aider is refused.
            await WaitForAlert("Please select a first aider.");
            // Selecting a document opens it as an image on its own page.
            await OnMain(() => emergency.EmergencyArrangementDocumentSelectedCommand.Execute(emergency.EmergencyArrangementDocuments[0]));
            var image = await Vm<ImagePageViewModel>();
            await WaitFor(() => image.DocumentSource != null);
            Assert.Equal("Muster point plan.png", image.Title);
            // The bytes read from the image source must equal the document served by the server.
            Assert.Equal(Store.EmergencyArrangementDocuments[0].Content, await Bytes((StreamImageSource)image.DocumentSource));
            await OnMain(() => image.BackCommand.Execute());
            await Vm<EmergencyArrangementsPageViewModel>();
            await OnMain(() =>
            {
                // First aider and fire warden are chosen by full name; they are sent as ids 1 and
                // 2.
                emergency.SelectedFirstAider = emergency.FirstAiders.Single(e => e.FullName == "John Smith");
                emergency.SelectedFireWarden = emergency.FireWardens.Single(e => e.FullName == "Priya Patel");
                emergency.SaveCommand.Execute();
            });
            await Vm<DailyRiskAssessmentPartBPageViewModel>();

            // Activities: a hazard for scaffolding, with a control measure.
            await Tap(partB.TapCommand, "Activities");
            var activities = await Vm<ActivitiesPageViewModel>();
            // The two activities are the ones chosen in site details.
            await WaitFor(() => activities.Activities?.Count == 2 && !activities.IsBusy);
            await OnMain(() => activities.ActivitySelectedCommand.Execute(activities.Activities.Single(a => a.Name == "Scaffolding erection")));
            var activity = await Vm<ActivityPageViewModel>();
            await WaitFor(() => activity.SelectedHazards != null && !activity.IsBusy);
            await OnMain(() => activity.AddHazardCommand.Execute());
            var addHazards = await Vm<AddHazardsPageViewModel>();
            // The hazard picker for the activity lists three hazards.
            await WaitFor(() => addHazards.FilteredHazards?.Count == 3 && !addHazards.IsBusy);
            await OnMain(() => { addHazards.HazardSelectedCommand.Execute(addHazards.FilteredHazards.Single(h => h.DocumentQuestion.Question == "Falls from height")); addHazards.AddCommand.Execute(); });
            await WaitFor(() => Shown is ActivityPage && activity.SelectedHazards?.Count == 1 && !activity.IsBusy);
            // Tapping the added hazard opens the control measure picker for it.
            await OnMain(() => activity.HazardSelectedCommand.Execute(activity.SelectedHazards[0]));
            await Pick(await ControlMeasures(), "Edge protection fitted");
            // The hazard's title counts its control measures, in the form "Control Measures  (1)"
            // with two spaces.
            await WaitFor(() => Shown is ActivityPage && activity.SelectedHazards?[0].ControlMeasureTitle == "Control Measures  (1)");
            // Saving the activity returns to the activities list.
            await OnMain(() => activity.SaveCommand.Execute());
            await Vm<ActivitiesPageViewModel>();
            await Back();

            // Permit to work: the notes hold the permit number.
            await Tap((await Vm<DailyRiskAssessmentPartBPageViewModel>()).TapCommand, "Permits");
            var permits = await Questions(2);
            var hotWorks = Question(permits, "Hot works permit");
            // The notes button for a permit question is titled for the permit number.
            Assert.Equal(" Permit Number ", hotWorks.NotesButtonTitle);
            // The notes typed here are appended to the answer, so the permit is sent as "Yes
            // HW-42".
            await OnMain(() => { hotWorks.YesCommand.Execute(); hotWorks.Notes = "HW-42"; Question(permits, "Permit to dig").NACommand.Execute(); permits.SaveCommand.Execute(); });
            await Vm<DailyRiskAssessmentPartBPageViewModel>();

            // Deliveries: every note is required.
            await Tap(partB.TapCommand, "Deliveries");
            var deliveries = await Vm<DeliveriesPageViewModel>();
            await WaitFor(() => deliveries.Deliveries != null && !deliveries.IsBusy);
            await OnMain(() => deliveries.AddCommand.Execute());
            var delivery = await Vm<DeliveryPageViewModel>();
            // A delivery has two questions, and both need notes.
            await WaitFor(() => delivery.DeliveryQuestions?.Count == 2);
            await OnMain(() => delivery.SaveCommand.Execute());
            // Saving with empty notes is refused.
            await WaitForAlert("Please add delivery notes.");
            await OnMain(() => { delivery.DeliveryQuestions[0].Notes = "Blocks, 2 pallets"; delivery.DeliveryQuestions[1].Notes = "Marshalled by Tom"; delivery.SaveCommand.Execute(); });
            // Each delivery note becomes its own row, so the list holds two.
            await WaitFor(() => Shown is DeliveriesPage && deliveries.Deliveries?.Count == 2);
            await Back();
            await Vm<DailyRiskAssessmentPartBPageViewModel>();
            await Back();

            // Site details saved again unchanged keep the hazards and control measures entered.
            await Tap((await Vm<DailyRiskAssessmentPageViewModel>()).TapCommand, "SiteDetails");
            var site = await Vm<SiteDetailsandActivitiesPageViewModel>();
            // On reopening, the page reloads the saved site and both activities before saving.
            await WaitFor(() => site.SelectedSite != null && site.SelectedWorkActivities.Count == 2 && !site.IsBusy);
            await OnMain(() => site.SaveCommand.Execute(null));

            // Two signatures (an employee found by name, a visitor by first name and surname), then completed by the user.
            await Tap((await Vm<DailyRiskAssessmentPageViewModel>()).TapCommand, "Sig");
            // The name search ignores case here: "john smith" finds employee 1.
            await AddSignature(s => s.EmployeeSearch = "john smith");
            // A visitor is typed with first name and surname only; on this page that is enough to
            // add.
            await AddSignature(s => { s.FirstName = "Dana"; s.Surname = "Visitor"; });
            var signatures = await Vm<SignaturesPageViewModel>();
            await WaitFor(() => signatures.EmployeeSignatures?.Count == 2 && !signatures.IsBusy);
            await OnMain(() => signatures.CompleteCommand.Execute());
            var completedBy = await Vm<CompletedBySignaturePageViewModel>();
            // The completed-by page fills in the signed-in user's name.
            await WaitFor(() => completedBy.FirstName == "Sam");
            await Sign();
            await OnMain(() => completedBy.CompleteCommand.Execute());
            await WaitForAlert("Do you wish to complete this document?");
            // A successful send returns to the DRA list and the server holds one DRA.
            await WaitFor(() => Shown is DailyRiskAssessmentListPage && Store.DailyRiskAssessments.Count == 1);

            var sent = Store.DailyRiskAssessments.Single();
            // Site 1 and project 1 come from site details; first aider 1 and fire warden 2 come
            // from emergency arrangements.
            Assert.Equal((1, 1, 1, 2), (sent.SiteId, sent.ProjectId, sent.FirstAiderId, sent.FireWardenId));
            Assert.Equal(new[] { "Brickwork", "Scaffolding erection" }, sent.DailyRiskAssessmentWorkActivities.Select(a => a.WorkActivity).OrderBy(n => n));
            // Each work activity carries a map from hazard to its control measures; scaffolding
            // has one hazard with one measure.
            var scaffolding = sent.DailyRiskAssessmentWorkActivities.Single(a => a.WorkActivity == "Scaffolding erection").HarzardsIncControls.Single();
            Assert.Equal(("Falls from height", "Edge protection fitted"), (scaffolding.Key, scaffolding.Value.Single()));
            var answers = sent.DailyRiskAssessmentDocumentAnswers.ToDictionary(g => g.Key, g => g.Value);
            // Answers are grouped by section name, and the applicable hazard's name is part of its
            // group key; keys are sorted ordinally for a stable order.
            Assert.Equal(new[] { "Applicable Hazards Working at Height", "Deliveries", "PPE", "Permit to work", "Site Hazards" }, answers.Keys.OrderBy(k => k, StringComparer.Ordinal));
            var unevenSent = answers["Site Hazards"].Single(a => a.HazardQuestion == "Uneven ground");
            // A plain answer is the answer text followed by a space and its notes, so Yes with no
            // notes is "Yes ".
            Assert.Equal("Yes ", unevenSent.HazardAnswer);
            Assert.Equal(new[] { "Exclusion zone set up", "Matting laid" }, unevenSent.ControlMeasures.OrderBy(m => m));
            Assert.Equal("No ", answers["Site Hazards"].Single(a => a.HazardQuestion == "Loose materials").HazardAnswer);
            // The PPE photo is sent as an extra answer named "Photo" carrying the image bytes.
            Assert.Equal(File.ReadAllBytes(photo), answers["PPE"].Single(a => a.HazardQuestion == "Photo").Image);
            Assert.Equal(3, answers["PPE"].Count(a => a.HazardAnswer == "Yes "));
            // Applicable hazard controls are answered "Yes" or "No" without a trailing space,
            // unlike the question pages.
            Assert.Contains(answers["Applicable Hazards Working at Height"], a => a.HazardQuestion == "Harness inspected" && a.HazardAnswer == "Yes");
            Assert.Contains(answers["Applicable Hazards Working at Height"], a => a.HazardQuestion == "Scaffold tag checked" && a.HazardAnswer == "No");
            Assert.Contains(answers["Permit to work"], a => a.HazardQuestion == "Hot works permit" && a.HazardAnswer == "Yes HW-42");
            // Delivery answers are the notes text itself.
            Assert.Equal(new[] { "Blocks, 2 pallets", "Marshalled by Tom" }, answers["Deliveries"].Select(a => a.HazardAnswer).OrderBy(n => n));
            // Signers are compared sorted, with only the completed-by signer flagged True.
            Assert.Equal(new[] { "Dana Visitor False", "John Smith False", "Sam Carter True" },
                sent.DailyRiskAssessmentSignatures.Select(s => $"{s.Forename} {s.Surname} {s.CompletedBy}").OrderBy(n => n));
            Assert.Equal(1, sent.DailyRiskAssessmentSignatures.Single(s => s.Forename == "John").EmployeeId);
            // Every signature's image bytes start with the same leading byte, 0x89.
            Assert.All(sent.DailyRiskAssessmentSignatures, s => Assert.Equal(0x89, s.FileBytes[0]));
            // Once sent, the DRA is no longer open, so the list shown earlier is now empty.
            Assert.Empty(list.DailyRiskAssessments);
        }

        [Fact]
        public async Task SiteDetailsComeFirstNeedASiteAndAnActivityAndTheDraCanBeDeleted()
        {
            var list = await OpenList();
            await OnMain(() => list.NewDailyRiskAssessmentCommand.Execute(null));
            var hub = await Vm<DailyRiskAssessmentPageViewModel>();
            // Both Part B and Signatures redirect to site details while no site is saved.
            foreach (var section in new[] { "B", "Sig" })
            {
                // Dialogs are cleared each time round because the same alert text repeats.
                PhoneDialogs.Clear();
                await Tap(hub.TapCommand, section);
                await WaitForAlert("You must complete the site details section before moving on.");
                await Vm<SiteDetailsandActivitiesPageViewModel>();
                await Back();
                await Vm<DailyRiskAssessmentPageViewModel>();
            }

            await Tap(hub.TapCommand, "SiteDetails");
            var site = await Vm<SiteDetailsandActivitiesPageViewModel>();
            await WaitFor(() => site.Sites?.Count > 0 && site.SelectedDailyRiskAssessment != null);
            // Saving with no site chosen is refused.
            await OnMain(() => site.SaveCommand.Execute(null));
            await WaitForAlert("You must select a site to continue.");
            // Block B has a single work activity.
            await OnMain(() => site.SelectedSite = site.Sites.Single(s => s.Name == "Riverside Block B"));
            await WaitFor(() => site.WorkActivities?.Count == 1 && !site.IsBusy);
            // A chosen site without an added work activity is also refused.
            await OnMain(() => site.SaveCommand.Execute(null));
            await WaitForAlert("You must select a work activity to continue.");
            await ChooseSite(site, "Riverside Block A", "Brickwork");
            await Vm<DailyRiskAssessmentPageViewModel>();

            // Reopened, the saved site and activity are chosen; the other activity of the site is left to add.
            await Tap(hub.TapCommand, "SiteDetails");
            site = await Vm<SiteDetailsandActivitiesPageViewModel>();
            // The saved activity is shown as chosen, and only the site's other activity,
            // Scaffolding erection, is left to add.
            await WaitFor(() => site.SelectedSite?.Name == "Riverside Block A" && site.SelectedWorkActivities.Count == 1 && site.WorkActivities?.Count == 1);
            Assert.Equal(("Brickwork", "Scaffolding erection"), (site.SelectedWorkActivities[0].Name, site.WorkActivities[0].Name));
            // Another site starts with none of the first site's activities chosen.
            await OnMain(() => site.SelectedSite = site.Sites.Single(s => s.Name == "Riverside Block B"));
            await WaitFor(() => site.WorkActivities?.Count == 1 && !site.IsBusy);
            Assert.Empty(site.SelectedWorkActivities);
            await Back();
            // Once site details are saved, Signatures opens directly.
            await Tap((await Vm<DailyRiskAssessmentPageViewModel>()).TapCommand, "Sig");
            await Vm<SignaturesPageViewModel>();

            // Deleting it from the list leaves no open DRA, so a new one can be started.
            await Back();
            await Vm<DailyRiskAssessmentPageViewModel>();
            await Back();
            await WaitFor(() => Shown is DailyRiskAssessmentListPage && list.DailyRiskAssessments?.Count == 1 && !list.IsBusy);
            // Removing the DRA from the list deletes it, so no open DRA is left.
            await OnMain(() => list.TapRemoveDailyRiskAssessmentCommand.Execute(list.DailyRiskAssessments[0]));
            await WaitFor(() => Resolve<IDailyRiskAssessmentInstanceService>().GetOpenDailyRiskAssessments().Result.Count == 0);
            PhoneDialogs.Clear();
            // With nothing open, starting a new DRA asks for confirmation again instead of
            // refusing.
            await OnMain(() => list.NewDailyRiskAssessmentCommand.Execute(null));
            await WaitForAlert("Would you like to start a new Daily Risk Assessment?");
        }

        [Fact]
        public async Task ReopenedSiteHazardsKeepTheirAnswersControlMeasuresAndEveryAddedHazard()
        {
            var partA = await PartA(await StartWithSite());
            await Tap(partA.TapCommand, "SiteHazards");
            var hazards = await Questions(2);
            // Uneven ground is answered No and given one control measure.
            await OnMain(() => { Question(hazards, "Uneven ground").NoCommand.Execute(); hazards.ShowControlMeasuresCommand.Execute(Question(hazards, "Uneven ground")); hazards.AddControlMeasuresCommand.Execute(); });
            await Pick(await ControlMeasures(), "Banksman in place");
            await WaitFor(() => Shown is QuestionsPage && hazards.ControlMeasures?.Count == 1);
            await OnMain(() => hazards.SaveControlMeasuresCommand.Execute());
            foreach (var added in new[] { "Loose materials", "Low beams" })
                await OnMain(() => { hazards.AddCommand.Execute(); hazards.EnteredQuestion = added; hazards.EnterQuestionCommand.Execute(); Question(hazards, added).YesCommand.Execute(); });
            // Notes are kept per question; only Low beams gets any.
            await OnMain(() => { Question(hazards, "Low beams").Notes = "Stair core"; hazards.SaveCommand.Execute(); });
            await Vm<DailyRiskAssessmentPartAPageViewModel>();

            await Tap(partA.TapCommand, "SiteHazards");
            // Reopened, the page shows the two stored questions plus the two added ones.
            hazards = await Questions(4);
            var uneven = Question(hazards, "Uneven ground");
            Assert.Equal((false, true, false), (uneven.Yes, uneven.No, uneven.NA));
            // The saved control measure is attached to its question again.
            Assert.Equal("Banksman in place", uneven.ControlMeasures.Single().DocumentQuestion.Question);
            Assert.True(Question(hazards, "Loose materials").Yes && Question(hazards, "Low beams").Yes);
            Assert.Equal("Stair core", Question(hazards, "Low beams").Notes);
            var power = Question(hazards, "Overhead power lines");
            // A question left unanswered stays with none of Yes, No or NA set.
            Assert.False(power.Yes || power.No || power.NA);
        }

        [Fact]
        public async Task PpePhotoIsPickedShownAndReplacedButKeptWhenReplaceIsCancelled()
        {
            var partA = await PartA(await StartWithSite());
            await Tap(partA.TapCommand, "PPE");
            var ppe = await Questions(3);
            // With no photo stored, the add-photo button is offered.
            Assert.True(ppe.ShowAddPhoto);
            var photos = Resolve<IPPEPhotoService>();
            // The queued answer chooses the gallery on the photo action sheet.
            PhoneDialogs.ActionSheetAnswers.Enqueue("Pick from gallery");
            NextPhoto();
            await OnMain(() => ppe.AddPhotoCommand.Execute());
            await WaitFor(() => photos.GetPPEPhoto(ppe.DailyRiskAssessmentId).Result != null && !ppe.IsBusy);
            var picked = photos.GetPPEPhoto(ppe.DailyRiskAssessmentId).Result.ImagePath;

            // A second AddPhoto shows the stored photo instead of adding one.
            await OnMain(() => ppe.AddPhotoCommand.Execute());
            await WaitFor(() => ppe.ShowPPEPhoto && !ppe.IsBusy);
            Assert.Equal(picked, ((FileImageSource)ppe.PPEPhotoSource).File);
            // Answering "Back" on the replace sheet cancels the replace.
            PhoneDialogs.ActionSheetAnswers.Enqueue("Back");
            await OnMain(() => ppe.ReplacePhotoCommand.Execute());
            // Two "Photo" sheets have now been shown, one from adding and one from the cancelled
            // replace.
            await WaitFor(() => PhoneDialogs.Shown.Count(d => d.Title == "Photo") == 2 && !ppe.IsBusy);
            // After the cancel, the old photo is still shown.
            Assert.True(ppe.ShowPPEPhoto);
            NextPhoto();
            // With no sheet answer queued, the replace goes through and the preview closes.
            await OnMain(() => ppe.ReplacePhotoCommand.Execute());
            await WaitFor(() => !ppe.ShowPPEPhoto && !ppe.IsBusy);
            var replaced = photos.GetPPEPhoto(ppe.DailyRiskAssessmentId).Result;
            Assert.NotEqual(picked, replaced.ImagePath);
            // The new photo has its own file on disk and an album path.
            Assert.True(File.Exists(replaced.ImagePath) && replaced.AlbumPath != null);
        }

        [Fact]
        public async Task UntickingAnApplicableHazardAndTappingADeliveryDeleteTheirAnswers()
        {
            var hub = await StartWithSite();
            var partA = await PartA(hub);
            await Tap(partA.TapCommand, "ApplicableHazards");
            var applicable = await Vm<ApplicableHazardsPageViewModel>();
            await WaitFor(() => applicable.ApplicableHazards?.Count == 2 && !applicable.IsBusy);
            var excavations = applicable.ApplicableHazards.Single(h => h.Name == "Excavations");
            await OnMain(() => { applicable.ApplicableHazardSelectedCommand.Execute(excavations); applicable.ShowHazardsCommand.Execute(excavations); });
            // One Excavations control is ticked, and the hazard is saved.
            await OnMain(() => { applicable.HazardSelectedCommand.Execute(excavations.DocumentQuestions.Single(q => q.Name == "Trench support in place")); applicable.BackCommand.Execute(); applicable.SaveCommand.Execute(); });
            await Vm<DailyRiskAssessmentPartAPageViewModel>();
            // Saving stores three answers under the Excavations group.
            Assert.Equal(3, (await Answers(applicable.DailyRiskAssessmentId)).Count(a => a.Key == "Applicable Hazards Excavations"));
            // A control added to the hazard since the save has no answer of its own.
            lock (Store.Lock) Store.DocumentQuestions.Add(new VelneTia.ViewModels.DocumentQuestionViewModel { Id = 21, DocumentQuestionCategoryId = 8, Question = "Spoil kept back from the edge" });

            await Tap(partA.TapCommand, "ApplicableHazards");
            applicable = await Vm<ApplicableHazardsPageViewModel>();
            await WaitFor(() => applicable.ApplicableHazards?.Count == 2 && !applicable.IsBusy);
            excavations = applicable.ApplicableHazards.Single(h => h.Name == "Excavations");
            // Reopened, the hazard is selected with one ticked control, and it now lists three
            // controls, including the new one.
            Assert.Equal((true, true, "Controls (1)", 3), (excavations.Selected, excavations.HasControls, excavations.HazardsTitle, excavations.DocumentQuestions.Count));
            // Unticking the hazard and saving deletes its answers; they were the only ones, so
            // none are left.
            await OnMain(() => { applicable.ApplicableHazardSelectedCommand.Execute(excavations); applicable.SaveCommand.Execute(); });
            await Vm<DailyRiskAssessmentPartAPageViewModel>();
            Assert.Empty(await Answers(applicable.DailyRiskAssessmentId));

            await Back();
            await Tap((await Vm<DailyRiskAssessmentPageViewModel>()).TapCommand, "B");
            await Tap((await Vm<DailyRiskAssessmentPartBPageViewModel>()).TapCommand, "Deliveries");
            var deliveries = await Vm<DeliveriesPageViewModel>();
            await WaitFor(() => deliveries.Deliveries != null && !deliveries.IsBusy);
            // An empty delivery list shows its overlay.
            Assert.True(deliveries.ShowOverlay);
            await OnMain(() => deliveries.AddCommand.Execute());
            var delivery = await Vm<DeliveryPageViewModel>();
            await WaitFor(() => delivery.DeliveryQuestions?.Count == 2);
            await OnMain(() => { delivery.DeliveryQuestions[0].Notes = "Blocks"; delivery.SaveCommand.Execute(); });
            // One filled note is not enough; every note is required.
            await WaitForAlert("Please add delivery notes.");
            await OnMain(() => { delivery.DeliveryQuestions[1].Notes = "Marshalled"; delivery.SaveCommand.Execute(); });
            await WaitFor(() => Shown is DeliveriesPage && deliveries.Deliveries?.Count == 2 && !deliveries.IsBusy);
            // Tapping a delivery deletes it and its answer.
            await OnMain(() => deliveries.DeliverySelectedCommand.Execute(deliveries.Deliveries.Single(d => d.HazardAnswer == "Blocks")));
            await WaitFor(() => deliveries.Deliveries.Count == 1 && !deliveries.IsBusy);
            // Only the other note's answer remains.
            Assert.Equal("Marshalled", (await Answers(deliveries.DailyRiskAssessmentId)).Single().HazardAnswer);
        }

        [Fact]
        public async Task SignaturesNeedASignerAndAPadAndAFailedSendIsKeptPendingUntilSync()
        {
            var hub = await StartWithSite();
            await Tap(hub.TapCommand, "Sig");
            var signatures = await Vm<SignaturesPageViewModel>();
            await WaitFor(() => signatures.EmployeeSignatures != null && !signatures.IsBusy);
            // Completing with no signatures does nothing, so after a short wait the signatures
            // page is still shown.
            await OnMain(() => signatures.CompleteCommand.Execute());
            await Task.Delay(300);
            Assert.IsType<SignaturesPage>(Shown);
            await OnMain(() => signatures.AddCommand.Execute());
            var signature = await Vm<SignaturePageViewModel>();
            await WaitFor(() => signature.Employees != null);
            // The uppercase name still selects the employee, but Add without a drawn signature is
            // refused.
            await OnMain(() => { signature.EmployeeSearch = "JOHN SMITH"; signature.AddCommand.Execute(); });
            await WaitForAlert("Please enter an employee and signature.");
            // A surname of only whitespace counts as missing, so the signed Add below is still
            // refused.
            await OnMain(() => { signature.EmployeeSearch = "Dana"; signature.FirstName = "Dana"; signature.Surname = " "; });
            await Sign();
            PhoneDialogs.Clear();
            await OnMain(() => signature.AddCommand.Execute());
            await WaitForAlert("Please enter an employee and signature.");
            await OnMain(() => { signature.Surname = "Visitor"; signature.AddCommand.Execute(); });
            signatures = await Vm<SignaturesPageViewModel>();
            await WaitFor(() => signatures.EmployeeSignatures?.Count == 1 && !signatures.IsBusy);

            // The API is unreachable when it is completed: the DRA is kept, pending, and no longer open.
            await OnMain(() => signatures.CompleteCommand.Execute());
            await Vm<CompletedBySignaturePageViewModel>();
            // The tokens are copied so that the session can be restored once the server restarts.
            var tokens = Store.AccessTokens.ToList();
            await Fixture.Server.StopAsync();
            // The completed-by page is reached through the shown page's binding context, because
            // the server stops before it is completed.
            await OnMain(() => ((CompletedBySignaturePageViewModel)Shown.BindingContext).CompleteCommand.Execute());
            var list = await Vm<DailyRiskAssessmentListPageViewModel>();
            var drafts = Resolve<IDailyRiskAssessmentInstanceService>();
            // The unsent DRA is kept as pending and is not listed as open.
            await WaitFor(() => drafts.GetPendingDailyRiskAssessments().Result.Count == 1 && list.DailyRiskAssessments?.Count == 0 && !list.IsBusy);

            // Back online, a new DRA is started with a control measure on a site hazard; sync sends the
            // pending one with both signatures and clears it, and only it.
            await Fixture.RestartAsync();
            Store.AccessTokens.AddRange(tokens);
            // A pending DRA does not block a new one, because it is no longer open.
            await OnMain(() => list.NewDailyRiskAssessmentCommand.Execute(null));
            await Tap((await Vm<DailyRiskAssessmentPageViewModel>()).TapCommand, "SiteDetails");
            await ChooseSite(await Vm<SiteDetailsandActivitiesPageViewModel>(), "Riverside Block A", "Brickwork");
            await Tap((await PartA(await Vm<DailyRiskAssessmentPageViewModel>())).TapCommand, "SiteHazards");
            var hazards = await Questions(2);
            await OnMain(() => { hazards.ShowControlMeasuresCommand.Execute(Question(hazards, "Uneven ground")); hazards.AddControlMeasuresCommand.Execute(); });
            await Pick(await ControlMeasures(), "Banksman in place");
            await WaitFor(() => Shown is QuestionsPage && hazards.ControlMeasures?.Count == 1);
            await OnMain(() => { hazards.SaveControlMeasuresCommand.Execute(); hazards.SaveCommand.Execute(); });
            await Vm<DailyRiskAssessmentPartAPageViewModel>();
            // Syncing sends the pending DRA with its two signatures and leaves the new open DRA as
            // it was.
            await Resolve<ISyncService>().SyncPending();
            Assert.Equal(new[] { "Dana Visitor False", "Sam Carter True" },
                Store.DailyRiskAssessments.Single().DailyRiskAssessmentSignatures.Select(s => $"{s.Forename} {s.Surname} {s.CompletedBy}").OrderBy(n => n));
            Assert.Empty(await drafts.GetPendingDailyRiskAssessments());
            // The new DRA's control measure survives the sync, so only the pending DRA was
            // cleared.
            Assert.Equal("Banksman in place", (await Answers(hazards.DailyRiskAssessmentId)).Single(a => a.HazardQuestion == "Uneven ground").ControlMeasures.Single());
        }

        // ---- steps -------------------------------------------------------------------------



        /// <summary>Signs in and opens the DRA list from the menu.</summary>
        async Task<DailyRiskAssessmentListPageViewModel> OpenList()
        {
            await SignIn();
            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/DailyRiskAssessmentList"));
            var list = await Vm<DailyRiskAssessmentListPageViewModel>();
            // Waits for the list to load, so that the counts tests read from it are meaningful.
            await WaitFor(() => list.DailyRiskAssessments != null);
            return list;
        }

        /// <summary>From the menu, a new DRA with Riverside Block A and its brickwork; returns the hub.</summary>
        async Task<DailyRiskAssessmentPageViewModel> StartWithSite()
        {
            // Riverside Block A with Brickwork is the minimum that unlocks the other sections.
            var list = await OpenList();
            await OnMain(() => list.NewDailyRiskAssessmentCommand.Execute(null));
            var hub = await Vm<DailyRiskAssessmentPageViewModel>();
            await Tap(hub.TapCommand, "SiteDetails");
            await ChooseSite(await Vm<SiteDetailsandActivitiesPageViewModel>(), "Riverside Block A", "Brickwork");
            return await Vm<DailyRiskAssessmentPageViewModel>();
        }

        /// <summary>
        /// Opens Part A from the hub and returns its view model.
        /// </summary>
        async Task<DailyRiskAssessmentPartAPageViewModel> PartA(DailyRiskAssessmentPageViewModel hub)
        {
            await Tap(hub.TapCommand, "A");
            return await Vm<DailyRiskAssessmentPartAPageViewModel>();
        }

        /// <summary>
        /// Reads all locally stored answers for a DRA, across every section.
        /// </summary>
        static Task<System.Collections.Generic.List<Mobile.Models.DailyRiskAssessmentDocumentAnswer>> Answers(int dailyRiskAssessmentId) =>
            Resolve<IDailyRiskAssessmentDocumentAnswerService>().GetDailyRiskAssessmentDocumentAnswersByDailyRiskAssessmentId(dailyRiskAssessmentId);

        /// <summary>
        /// Runs a section command with its key string, such as "A" or "SiteHazards", through
        /// OnMain.
        /// </summary>
        static Task Tap(ICommand command, string parameter) => OnMain(() => command.Execute(parameter));

        /// <summary>
        /// Picks a site by name, adds each named activity, then saves.
        /// </summary>
        async Task ChooseSite(SiteDetailsandActivitiesPageViewModel site, string name, params string[] activities)
        {
            // Waits for the sites and the DRA being edited, since selecting a site before they
            // load would fail.
            await WaitFor(() => site.Sites?.Count > 0 && site.SelectedDailyRiskAssessment != null);
            await OnMain(() => site.SelectedSite = site.Sites.Single(s => s.Name == name));
            // Selecting a site reloads its work activities, so the wait lets that finish.
            await WaitFor(() => site.WorkActivities != null && !site.IsBusy);
            foreach (var activity in activities)
                await OnMain(() => { site.SelectedWorkActivity = site.WorkActivities.Single(a => a.Name == activity); site.TapAddCommand.Execute(null); });
            await OnMain(() => site.SaveCommand.Execute(null));
        }

        /// <summary>
        /// Opens the questions page and waits until it holds exactly count questions and is idle.
        /// </summary>
        async Task<QuestionsPageViewModel> Questions(int count)
        {
            var questions = await Vm<QuestionsPageViewModel>();
            await WaitFor(() => questions.Questions?.Count == count && !questions.IsBusy);
            return questions;
        }

        /// <summary>
        /// Single throws if no question, or more than one question, has the text.
        /// </summary>
        static QuestionAnswerViewModel Question(QuestionsPageViewModel questions, string text) =>
            questions.Questions.Single(q => q.DocumentQuestion.Question == text);

        async Task<ControlMeasuresPageViewModel> ControlMeasures()
        {
            var measures = await Vm<ControlMeasuresPageViewModel>();
            // Waits for at least four control measures to load before any are picked by name.
            await WaitFor(() => measures.FilteredControlMeasures?.Count >= 4 && !measures.IsBusy);
            return measures;
        }

        /// <summary>Ticks the measures and adds them (the page goes back).</summary>
        static Task Pick(ControlMeasuresPageViewModel measures, params string[] names) => OnMain(() =>
        {
            // Single throws if a name is missing, so a misspelt measure fails at once.
            foreach (var name in names)
                measures.ControlMeasureSelectedCommand.Execute(measures.FilteredControlMeasures.Single(m => m.DocumentQuestion.Question == name));
            // Adding the ticked measures goes back to the page that opened the picker.
            measures.AddCommand.Execute();
        });

        /// <summary>Signatures → Add → the signer, a drawn signature → Add → back on Signatures.</summary>
        async Task AddSignature(Action<SignaturePageViewModel> signer)
        {
            var signatures = await Vm<SignaturesPageViewModel>();
            await WaitFor(() => signatures.EmployeeSignatures != null && !signatures.IsBusy);
            await OnMain(() => signatures.AddCommand.Execute());
            var signature = await Vm<SignaturePageViewModel>();
            await WaitFor(() => signature.Employees != null);
            // The signer callback fills the name fields or the search before the pad is signed.
            await OnMain(() => signer(signature));
            await Sign();
            await OnMain(() => signature.AddCommand.Execute());
            // The add is done when the signatures page is shown again.
            await WaitFor(() => Shown is SignaturesPage);
        }



        /// <summary>
        /// Reads the whole image stream into a byte array so it can be compared with the served
        /// content.
        /// </summary>
        static async Task<byte[]> Bytes(StreamImageSource source)
        {
            using (var stream = await source.Stream(CancellationToken.None))
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory);
                return memory.ToArray();
            }
        }
    }
}
