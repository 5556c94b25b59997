/*
 * End-to-end tests that drive the app's view models against the stub API and check the result in
 * the server's Store: closing a snag with a photo and signature, and emailing published site
 * reports and forms. The helpers chain into one walk through the app. OpenMenu reaches a page
 * through the menu, CloseSnag walks the close page, the signature page and back to the list, and
 * Pick and AddPicked walk the AddEmail page. Each action runs through OnMain and is followed by a
 * WaitFor that polls until the view model settles, so assertions only read settled state. Texts
 * and Visible read what the user sees, for assertions on the screen itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media;
using SignaturePad.Forms;
using VelneTia.Mobile;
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
    /// Each test signs in against the server held by the shared ServerFixture passed to the base
    /// class.
    /// </summary>
    public class SnagAndEmailTests : AppTest
    {
        public SnagAndEmailTests(ServerFixture fixture) : base(fixture) { }


        /// <summary>What the user reads on the page shown: its visible labels, list rows included.</summary>
        static string[] Texts() => MainThread.Invoke(() => Visible(Shown).OfType<Label>().Select(l => l.Text).ToArray());

        /// <summary>
        /// Walks the element tree depth first and drops any invisible VisualElement together with
        /// everything below it. A ListView contributes the views of its templated ViewCell rows
        /// instead of its logical children, so list rows show up in Texts. Elements that are not
        /// VisualElements are always kept.
        /// </summary>
        static IEnumerable<Element> Visible(Element element) =>
            element is VisualElement view && !view.IsVisible ? Enumerable.Empty<Element>()
            : new[] { element }.Concat((element is ListView list ? ((ITemplatedItemsView<Cell>)list).TemplatedItems.OfType<ViewCell>().Select(c => (Element)c.View)
                : element.LogicalChildren).SelectMany(Visible));



        /// <summary>
        /// The entry must name a page the menu can navigate to; the method returns once that page's
        /// view model of type T is found.
        /// </summary>
        async Task<T> OpenMenu<T>(string entry) where T : class
        {
            await OnMain(() => Menu.NavigateCommand.Execute("NavigationPage/" + entry));
            return await Vm<T>();
        }

        async Task<OpenSnagsPageViewModel> OpenSnags(int count)
        {
            var list = await OpenMenu<OpenSnagsPageViewModel>("OpenSnags");
            // Snags stays null until the first load, so the null-conditional comparison is false
            // until then. The count must match and the busy flag must be clear.
            await WaitFor(() => list.Snags?.Count == count && !list.IsBusy);
            return list;
        }

        /// <summary>Taps the snag, writes the close detail, takes a photo, signs and completes: back on the list.</summary>
        async Task<byte[]> CloseSnag(OpenSnagsPageViewModel list, OpenSnag snag, string detail, Func<Task> beforeClose = null)
        {
            await OnMain(() => list.SnagSelectedCommand.Execute(snag));
            var close = await Vm<CloseSnagPageViewModel>();
            // The photo path is taken before the photos command runs, and its bytes are returned
            // at the end. Callers compare them with the stored close photo.
            var photo = NextPhoto();
            await OnMain(() => { close.ClosedOutDetail = detail; close.PhotosCommand.Execute(); });
            // Close must wait until the photo has loaded, otherwise the close page has no image to
            // send.
            await WaitFor(() => close.ImageBytes != null && !close.IsBusy);
            await OnMain(() => close.CloseCommand.Execute());
            var sign = await Vm<CloseSnagSignaturePageViewModel>();
            // FirstName being set marks the signature page as loaded. beforeClose runs at that
            // point, so a test can stop the server just before completion.
            await WaitFor(() => sign.FirstName != null);
            if (beforeClose != null) await beforeClose();
            await Sign();
            await OnMain(() => sign.CompleteCommand.Execute());
            await WaitFor(() => Shown is OpenSnagsPage);
            return File.ReadAllBytes(photo);
        }

        [Fact]
        public async Task OwnOpenSnagIsClosedWithDetailPhotoAndSignatureAndLeavesTheList()
        {
            await SignInAndSync();
            var list = await OpenSnags(1);
            // The snag's row label and its priority must both be visible before the close.
            Assert.Contains("SNAG 1 - 01/05/2024", Texts());
            Assert.Contains("High", Texts());

            var photo = await CloseSnag(list, list.Snags[0], "Handrail fitted");

            // Store holds the server's records, so these checks prove the close-out reached the
            // API and not just local storage.
            var closed = Store.Snags.Single(s => s.Id == 1);
            Assert.Equal("Handrail fitted", closed.CloseDetail);
            Assert.Equal("Sam Carter", closed.ClosedOutBy);
            Assert.Equal(Guid.Parse(App.UserId), closed.ClosedOutById);
            Assert.NotNull(closed.CloseDate);
            Assert.Equal(photo, closed.ClosePhotoReference);
            // Only the first four bytes of the stored signature are compared, so the rest of the
            // image may vary.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, closed.CloseSignatureReference.Take(4));
            // Navigation has returned to the list, so its view model is fetched again rather than
            // reused.
            list = await Vm<OpenSnagsPageViewModel>();
            await OnMain(() => list.RefreshSnagsCommand.Execute());
            await WaitFor(() => list.Snags?.Count == 0 && !list.IsBusy);
            Assert.DoesNotContain("SNAG 1 - 01/05/2024", Texts());
        }

        [Fact]
        public async Task SnagClosedWhileTheApiIsUnreachableStaysPendingUntilSyncSendsIt()
        {
            await SignInAndSync();
            var list = await OpenSnags(1);
            // The server stops after the signature page loads, so Complete runs while the API
            // cannot be reached.
            await CloseSnag(list, list.Snags[0], "Handrail fitted", () => Fixture.Server.StopAsync());
            list = await Vm<OpenSnagsPageViewModel>();
            // The snag leaves the open list even though the server has not received the close.
            await WaitFor(() => list.Snags?.Count == 0 && !list.IsBusy);
            var sync = await OpenMenu<SyncPageViewModel>("Sync");
            // The pending item is named "Open Snag " followed by the snag's row label.
            await WaitFor(() => sync.SyncItems?.Count == 1);
            Assert.Equal("Open Snag SNAG 1 - 01/05/2024", sync.SyncItems[0].Name);

            // The API is back and still knows the session: Sync sends the close-out without a new sign-in.
            var tokens = Store.AccessTokens.ToList();
            await Fixture.RestartAsync();
            Store.AccessTokens.AddRange(tokens);
            // Clearing LastSynced lets the sync run without waiting out the delay between syncs.
            App.LastSynced = null;
            await OnMain(() => sync.SyncCommand.Execute());
            await WaitFor(() => sync.SyncItems.Count == 0);
            Assert.IsType<SyncPage>(Shown);
            Assert.Equal("Handrail fitted", Store.Snags.Single(s => s.Id == 1).CloseDetail);
            Assert.NotNull(Store.Snags.Single(s => s.Id == 1).CloseSignatureReference);
        }

        [Fact]
        public async Task DecliningAConfirmationKeepsTheSnagOpenAndTheListFollowsTheServersOwners()
        {
            await SignInAndSync();
            var list = await OpenSnags(1);
            // The list row carries the same image the server holds for the snag.
            Assert.Equal(Store.Snags.Single(s => s.Id == 1).Image, list.Snags[0].Image);
            await OnMain(() => list.SnagSelectedCommand.Execute(list.Snags[0]));
            var close = await Vm<CloseSnagPageViewModel>();
            // Priority and HasImage are compared as one tuple, so a failure shows both values.
            Assert.Equal(("High", true), (close.Priority, close.HasImage));
            // The queued false answers the next alert, so the confirmation is declined.
            PhoneDialogs.AlertAnswers.Enqueue(false);
            await OnMain(() => close.CloseCommand.Execute());
            await WaitForAlert("Are you sure you wish to close this snag?");
            await WaitFor(() => !close.IsBusy);
            // Declining leaves the user on the close page.
            Assert.IsType<CloseSnagPage>(Shown);

            await OnMain(() => close.CloseCommand.Execute());
            var sign = await Vm<CloseSnagSignaturePageViewModel>();
            // Declining the submit prompt keeps the signature page open and sends nothing.
            PhoneDialogs.AlertAnswers.Enqueue(false);
            await OnMain(() => sign.CompleteCommand.Execute());
            await WaitForAlert("Do you wish to submit this document?");
            await WaitFor(() => !sign.IsBusy);
            Assert.IsType<CloseSnagSignaturePage>(Shown);
            await Back();
            await Vm<CloseSnagPageViewModel>();
            await OnMain(() => close.BackCommand.Execute());
            // Leaving the close page warns about lost progress before returning to the list.
            await WaitForAlert("Any unsaved progress will be lost");
            list = await Vm<OpenSnagsPageViewModel>();
            await WaitFor(() => list.Snags?.Count == 1 && !list.IsBusy);
            // Neither declined prompt recorded a close on the server.
            Assert.Null(Store.Snags.Single(s => s.Id == 1).CloseDate);

            // Snag 1 is handed to the foreman and the foreman's snag 3 to this user.
            Store.Change(Store.Snags.Single(s => s.Id == 1), s => s.ActionOwnerId = Guid.Parse("b2e4f6a8-1c3d-4e5f-8a9b-0c1d2e3f4a5b"));
            // After the ownership swap the refreshed list holds only snag 3. The list follows the
            // server's action owners, not what was loaded before.
            Store.Change(Store.Snags.Single(s => s.Id == 3), s => s.ActionOwnerId = Guid.Parse(App.UserId));
            await OnMain(() => list.RefreshSnagsCommand.Execute());
            await WaitFor(() => list.Snags?.Count == 1 && list.Snags[0].Id == 3 && !list.IsBusy);
        }

        /// <summary>Add, pick a type, tap the rows named on the AddEmail page (a new address is created), then Add.</summary>
        async Task<AddEmailPageViewModel> Pick(EmailListPageViewModel emails, string type, params string[] names)
        {
            await OnMain(() => { emails.AddCommand.Execute(); emails.TypeCommand.Execute(type); });
            var add = await Vm<AddEmailPageViewModel>();
            await WaitFor(() => add.EmailDistributionTypes?.Count > 0 && !add.IsBusy);
            // Rows are matched by Name with First, so a missing name throws. "Add New Email..." is
            // the row that opens the entry for a new address.
            await OnMain(() => { foreach (var name in names) add.EmailSelectedCommand.Execute(add.EmailDistributionTypes.First(e => e.Name == name)); });
            return add;
        }

        async Task AddPicked(AddEmailPageViewModel add)
        {
            await OnMain(() => add.AddEmailsCommand.Execute());
            // Adding returns to the email list, which is what this waits for.
            await WaitFor(() => Shown is EmailListPage);
        }

        /// <summary>Picks the Site Management list, the synced Quantity Surveyor and a new address (first typed wrong), and sends.</summary>
        async Task SendToListAddressAndNewAddress(EmailListPageViewModel emails)
        {
            await AddPicked(await Pick(emails, "DistributionList", "Site Management"));
            var add = await Pick(emails, "Email", "Quantity Surveyor", "Add New Email...");
            // The synced Quantity Surveyor row shows its address.
            Assert.Contains("qs@example.com", Texts());
            await OnMain(() => { add.NewName = "Site Office"; add.NewEmail = "abc"; add.CreateNewEmailCommand.Execute(); });
            // "abc" is rejected with a visible validation message and no address is created.
            Assert.Contains("Invalid email address", Texts());
            await OnMain(() => { add.NewEmail = "office@example.com"; add.CreateNewEmailCommand.Execute(); });
            Assert.DoesNotContain("Invalid email address", Texts());
            await OnMain(() => add.Search = "office"); // picks hidden by the search are still added
            await AddPicked(add);
            // Three entries are expected: the distribution list, the synced address and the new
            // address.
            await WaitFor(() => emails.EmailTypes.Count == 3);
            // Intersect keeps the order of Texts, so this checks the order on screen as well as
            // which entries are shown.
            Assert.Equal(new[] { "Quantity Surveyor - qs@example.com", "Site Management", "Site Office - office@example.com" }, Texts().Intersect(emails.EmailTypes.Select(e => e.DisplayName)));
            await OnMain(() => emails.CompleteCommand.Execute());
            // The helper ends once the send confirmation appears. Each caller then waits for the
            // page it expects next.
            await WaitForAlert("Confirm Send");
        }

        /// <summary>A site report sent through the app's service, as its Submit does (the site report job's own tests walk its pages).</summary>
        static async Task<SiteReport> PublishReport()
        {
            var reports = Resolve<ISiteReportService>();
            // UpdateSiteReport returns the stored report with its LocalId, which SendSiteReport
            // then takes. The new MobileReference is later matched against the mail's
            // MobileFormId.
            var report = await reports.UpdateSiteReport(new SiteReport { ProjectId = App.ProjectId, Date = DateTime.Now, Type = App.RoleId, MobileReference = Guid.NewGuid() });
            await reports.SendSiteReport(report.LocalId);
            return report;
        }

        /// <summary>
        /// Kept in alphabetical order because tests compare it with the sorted recipients. The two
        /// addresses not typed or picked by name are expected to come from the Site Management
        /// list.
        /// </summary>
        static readonly string[] ListAddressAndNew = { "director@example.com", "hs@example.com", "office@example.com", "qs@example.com" };

        [Fact]
        public async Task PublishedSiteReportIsMailedToAListAnAddressAndANewAddress()
        {
            await SignInAndSync();
            var report = await PublishReport();

            var list = await OpenMenu<SiteReportListPageViewModel>("SiteReportList");
            await WaitFor(() => list.SiteReports?.Count == 1 && list.SiteReports[0].Published);
            await OnMain(() => list.SiteReportEmailCommand.Execute(list.SiteReports[0]));
            await SendToListAddressAndNewAddress(await Vm<EmailListPageViewModel>());

            await WaitFor(() => Shown is SiteReportListPage);
            var mail = Assert.Single(Store.SentMails);
            // The sender is the signed-in user's address.
            Assert.Equal(("SiteReport", report.MobileReference, "site.manager@example.com"), (mail.Kind, mail.MobileFormId, mail.From));
            Assert.Equal(ListAddressAndNew, mail.To.OrderBy(a => a));
        }

        [Fact]
        public async Task PublishedSiteFormIsMailedToAListAnAddressAndANewAddress()
        {
            await SignInAndSync();
            var forms = Resolve<ISiteFormService>();
            var form = (await forms.GetSiteForms()).First();
            var instance = await forms.AddSiteFormInstance(new SiteFormInstance { FormId = form.Id, FormName = form.Name, MobileFormId = Guid.NewGuid(), ProjectId = App.ProjectId, DateAdded = DateTime.Now });
            await forms.SendSiteFormInstance(instance.LocalId);

            var list = await OpenMenu<SiteFormInstancesPageViewModel>("SiteFormInstances");
            await WaitFor(() => list.SiteFormInstances?.Count == 1 && list.SiteFormInstances[0].Published);
            // The instance's options are shown before its email command runs, both in one
            // main-thread step.
            await OnMain(() => { list.SiteFormInstances[0].ShowOptionsCommand.Execute(); list.SiteFormInstanceEmailCommand.Execute(list.SiteFormInstances[0]); });
            await SendToListAddressAndNewAddress(await Vm<EmailListPageViewModel>());

            await WaitFor(() => Shown is SiteFormInstancesPage);
            var mail = Assert.Single(Store.SentMails);
            // MobileFormId is nullable on the instance, hence .Value.
            Assert.Equal(("FormInstance", instance.MobileFormId.Value), (mail.Kind, mail.MobileFormId));
            Assert.Equal(ListAddressAndNew, mail.To.OrderBy(a => a));
        }

        [Fact]
        public async Task MailNeedsARecipientAndAValidNewAddressGoesToAProjectsUsersAndSaysWhenSendingFails()
        {
            await SignInAndSync();
            await PublishReport();
            var list = await OpenMenu<SiteReportListPageViewModel>("SiteReportList");
            await WaitFor(() => list.SiteReports?.Count == 1);
            await OnMain(() => list.SiteReportEmailCommand.Execute(list.SiteReports[0]));
            var emails = await Vm<EmailListPageViewModel>();
            // Completing with no recipients must not raise the send confirmation; this is checked
            // further down.
            await OnMain(() => emails.CompleteCommand.Execute());

            var add = await Pick(emails, "Email", "Add New Email...");
            // With both fields blank, the name is checked first and the address only once a name
            // is given.
            await OnMain(() => add.CreateNewEmailCommand.Execute());
            Assert.Contains("A name is required", Texts());
            await OnMain(() => { add.NewName = "Site Office"; add.CreateNewEmailCommand.Execute(); });
            Assert.Contains("An email address is required", Texts());
            await OnMain(() => add.BackCommand.Execute());
            await WaitFor(() => Shown is EmailListPage);
            Assert.DoesNotContain(PhoneDialogs.Shown, d => d.Message == "Confirm Send");

            add = await Pick(emails, "Project", "Riverside Apartments");
            // The AddEmail page lists both projects before the pick.
            Assert.Equal(new[] { "Northgate Office Block", "Riverside Apartments" }, Texts());
            await AddPicked(add);
            add = await Pick(emails, "Project");
            // A project that has already been added is no longer offered.
            Assert.Equal(new[] { "Northgate Office Block" }, Texts());
            await OnMain(() => add.BackCommand.Execute());
            await WaitFor(() => Shown is EmailListPage);
            await OnMain(() => emails.CompleteCommand.Execute());
            await WaitFor(() => Shown is SiteReportListPage);
            // Picking a project mails its users: Riverside Apartments gives these three addresses.
            Assert.Equal(new[] { "foreman@example.com", "site.manager@example.com", "visitor@example.com" }, Store.SentMails.Single().To.OrderBy(a => a));

            await OnMain(() => list.SiteReportEmailCommand.Execute(list.SiteReports[0]));
            emails = await Vm<EmailListPageViewModel>();
            await AddPicked(await Pick(emails, "DistributionList", "Commercial"));
            // With the server stopped, the send fails. The user stays on the email list with the
            // pick kept, so they can retry.
            await Fixture.Server.StopAsync();
            await OnMain(() => emails.CompleteCommand.Execute());
            await WaitForAlert("Failed to send, please retry");
            Assert.IsType<EmailListPage>(Shown);
            Assert.Equal("Commercial", emails.EmailTypes.Single().Name);
        }
    }
}
