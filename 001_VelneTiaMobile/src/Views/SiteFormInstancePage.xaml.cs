namespace VelneTia.Mobile.Views
{
    using System.Linq;
    using System.Threading.Tasks;
    using VelneTia.Mobile.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// The siteform page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteFormInstancePage : ContentPage
    {
        public SiteFormInstancePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Occurs immediately before a page becomes visible.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The cast throws if the binding context is another type. With no context yet, nothing
            // is hooked up.
            var viewModel = (SiteFormInstancePageViewModel)this.BindingContext;

            if (viewModel == null)
            {
                return;
            }

            // The view model reaches the signature pad and question list only through these
            // delegates, since it holds no reference to the page's controls.
            viewModel.ClearSignature = () => { this.SignatureView.Clear(); };
            viewModel.SignatureFromStream = this.GetSignatureStream;
            viewModel.ScrollToItem = item => { this.QuestionsList.ScrollTo(item, ScrollToPosition.MakeVisible, false); };
        }

        /// <summary>
        /// Occurs when the page is no longer visible.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var viewModel = (SiteFormInstancePageViewModel)this.BindingContext;

            if (viewModel == null)
            {
                return;
            }

            // Unhooking while hidden keeps the view model from calling into this page's controls.
            viewModel.ClearSignature = null;
            viewModel.SignatureFromStream = null;
        }

        /// <summary>
        /// Get a stream of a signature
        /// </summary>
        /// <returns>The stream.</returns>
        private async Task<byte[]> GetSignatureStream()
        {
            // Only a pad with at least one stroke point yields an image. Otherwise callers get
            // null.
            if (this.SignatureView != null && this.SignatureView.Points != null && this.SignatureView.Points.Count() > 0)
            {
                // get the stream from the signature and convert it to a bytearray
                using (var stream = await this.SignatureView.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, true, true))
                {
                    // The using block disposes the image stream once it has been copied into the
                    // byte array.
                    return await VelneTia.Mobile.Helpers.ImageConverter.ReadFully(stream);
                }
            }
            else
            {
                return await Task.Run<byte[]>(() => { return (byte[])null; });
            }
        }
    }
}
