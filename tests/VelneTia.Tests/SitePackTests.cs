/*
 * UI tests that drive the app's site pack list against the test server: sign in, browse folders
 * and back, open a PDF, and download a folder or a file, then browse it offline once the server is
 * stopped. Names turns the current rows into one comma-joined string, so Listed can wait for an
 * exact set of rows in an exact order. Tap runs the row's selection command on the main thread.
 * ViewedPdf returns the saved PDF's bytes only once the file is on disk and the viewer has loaded
 * it, so each test can compare them with the server's copy in Store.Files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using VelneTia.Mobile;
using VelneTia.Mobile.Controls;
using VelneTia.Mobile.Droid.CustomRenderers;
using VelneTia.Mobile.Services;
using VelneTia.Mobile.ViewModels;
using VelneTia.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace VelneTia.Tests
{
    public class SitePackTests : AppTest
    {
        public SitePackTests(ServerFixture fixture) : base(fixture) { }

        /// <summary>
        /// Gives null while SitePackDocuments is still null, so a wait on a list of names cannot
        /// match before the rows have loaded.
        /// </summary>
        static string Names(SitePackListPageViewModel list) => list.SitePackDocuments == null ? null : string.Join(",", list.SitePackDocuments.Select(d => d.FileName));

        /// <summary>Waits until the list shows these rows and is no longer busy (a busy page ignores taps).</summary>
        static Task Listed(SitePackListPageViewModel list, string names, bool? showBack = null) =>
            WaitFor(() => !list.IsBusy && Names(list) == names && (showBack == null || list.ShowBack == showBack));

        /// <summary>
        /// First throws if no row has this name, so a tap on a row that is not listed fails the
        /// test at once instead of waiting.
        /// </summary>
        static Task Tap(SitePackListPageViewModel list, string name) =>
            OnMain(() => list.SitePackDocumentSelectedCommand.Execute(list.SitePackDocuments.First(d => d.FileName == name)));

        /// <summary>Waits for the PDF page to show the file: written under Personal/PDF and loaded by the viewer.</summary>
        async Task<byte[]> ViewedPdf(string savedName)
        {
            await Vm<PdfPageViewModel>();
            var personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var path = Path.Combine(personal, "PDF", savedName);
            var viewer = $"file:///android_asset/pdfjs/web/viewer.html?file=file:///{personal}/PDF/{savedName}";
            // The renderer and its web view are read on the main thread; the as cast gives null
            // for any other renderer, which keeps the wait going rather than matching.
            await WaitFor(() => File.Exists(path) && MainThread.Invoke(() =>
                (Platform.GetRenderer(Descendants(Shown).OfType<PdfWebView>().Single()) as PdfWebViewRenderer)?.Control.Url) == viewer);
            return File.ReadAllBytes(path);
        }

        [Fact]
        public async Task BrowsesTheProjectsPackIntoAFolderAndBackAndViewsAPdf()
        {
            await SignIn();
            var list = await Vm<SitePackListPageViewModel>();
            await Listed(list, "Drawings,Permits,Site rules.pdf");

            await Tap(list, "Drawings");
            // Inside a folder the back control is shown; at the root (next check) it is hidden.
            await Listed(list, "Level 1,Ground floor plan.pdf", true);
            await OnMain(() => list.BackCommand.Execute());
            await Listed(list, "Drawings,Permits,Site rules.pdf", false);

            await Tap(list, "Site rules.pdf");
            // The row is listed as "Site rules.pdf" but saved as "site-rules.pdf", the key of the
            // server's copy.
            Assert.Equal(Store.Files["site-rules.pdf"].Bytes(), await ViewedPdf("site-rules.pdf"));
        }

        [Fact]
        public async Task ADownloadedFolderIsBrowsedAndViewedOfflineUntilItsDownloadIsDeleted()
        {
            await SignIn();
            var list = await Vm<SitePackListPageViewModel>();
            await Listed(list, "Drawings,Permits,Site rules.pdf");
            // The row object is kept so its Downloaded and Downloading flags can be watched after
            // the command runs.
            var drawings = list.SitePackDocuments.First(d => d.FileName == "Drawings");
            await OnMain(() => list.SitePackDownloadCommand.Execute(drawings));
            await WaitFor(() => drawings.Downloaded && !drawings.Downloading);

            // With the server down, the refresh can only show what was downloaded, so the root
            // lists Drawings alone.
            await Fixture.Server.StopAsync();
            await OnMain(() => list.RefreshSitePackDocumentsCommand.Execute());
            await Listed(list, "Drawings");
            await Tap(list, "Drawings");
            // Offline, Drawings lists only its downloaded file, not the Level 1 folder.
            await Listed(list, "Ground floor plan.pdf", true);
            await Tap(list, "Ground floor plan.pdf");
            Assert.Equal(Store.Files["ground-floor-plan.pdf"].Bytes(), await ViewedPdf("ground-floor-plan.pdf"));

            var pdf = await Vm<PdfPageViewModel>();
            await OnMain(() => pdf.BackCommand.Execute());
            // Leaving the PDF page returns to the same list page, whose view model is still inside
            // Drawings.
            await WaitFor(() => Shown is SitePackListPage);
            await OnMain(() => list.BackCommand.Execute());
            await Listed(list, "Drawings", false);
            // Row 0 is Drawings, the only row listed offline.
            await OnMain(() => list.SitePackDeleteDownloadCommand.Execute(list.SitePackDocuments[0]));
            // The offline file service is taken from the app's Prism container so the test can
            // check what is left on the device.
            var files = ((App)Application.Current).Container.Resolve<ISitePackOfflineFileService>();
            await WaitFor(() => !list.SitePackDocuments[0].Downloaded);
            Assert.Empty(await files.GetFiles());
        }

        [Fact]
        public async Task AFileDownloadKeepsItsFoldersAndAFolderShowsDownloadedOnlyWithEveryRealFile()
        {
            await SignIn();
            var list = await Vm<SitePackListPageViewModel>();
            await Listed(list, "Drawings,Permits,Site rules.pdf");
            Assert.DoesNotContain(list.SitePackDocuments, d => d.Downloaded); // Permits holds only the "." placeholder
            await Tap(list, "Drawings");
            await Listed(list, "Level 1,Ground floor plan.pdf");
            await Tap(list, "Level 1");
            await Listed(list, "Level 1 plan.pdf");
            var plan = list.SitePackDocuments[0];
            await OnMain(() => list.SitePackDownloadCommand.Execute(plan));
            await WaitFor(() => plan.Downloaded && !plan.Downloading);
            await OnMain(() => list.BackCommand.Execute());
            await Listed(list, "Level 1,Ground floor plan.pdf");
            // Level 1 counts as downloaded once its only file is, while Ground floor plan.pdf was
            // never downloaded.
            Assert.Equal(new[] { true, false }, list.SitePackDocuments.Select(d => d.Downloaded));

            // Offline, the root lists only Drawings and each level down lists only the downloaded
            // branch, so the download of one file kept every folder above it.
            await Fixture.Server.StopAsync();
            await OnMain(() => list.BackCommand.Execute());
            await Listed(list, "Drawings");
            await Tap(list, "Drawings");
            await Listed(list, "Level 1");
            await Tap(list, "Level 1");
            await Listed(list, "Level 1 plan.pdf");
        }
    }
}
