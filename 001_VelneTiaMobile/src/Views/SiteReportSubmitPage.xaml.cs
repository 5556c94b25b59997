/*
 * Connects the page's signature pad to its view model only while the page is on screen. On
 * appearing, it gives the view model one delegate that clears the pad and another that reads the
 * drawn signature as PNG bytes. On disappearing, it removes both and clears the stored signature.
 */
using System;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.ViewModels;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteReportSubmitPage : ContentPage
    {
        public SiteReportSubmitPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The cast throws if the binding context is some other type. A null context skips all
            // wiring.
            var viewModel = (SiteReportSubmitPageViewModel)BindingContext;
            if (viewModel == null) return;

            viewModel.ClearSignature = () => SignatureView.Clear();
            viewModel.SignatureFromStream = async () => 
            {

                // An empty pad has no points, so no image is rendered.
                if (SignatureView != null && SignatureView.Points != null && SignatureView.Points.Count() > 0)
                {
                    using (var stream = await SignatureView.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png))
                    {
                        return await ImageConverter.ReadFully(stream);
                    }
                }

                // Callers get null, not an empty array, when nothing was drawn.
                return await Task.Run<byte[]>(() => { return (byte[])null; });
            };
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            var viewModel = (SiteReportSubmitPageViewModel)BindingContext;
            if (viewModel == null) return;

            // The delegates capture this page, so clearing them stops the view model from holding
            // onto it.
            viewModel.ClearSignature = null;
            viewModel.SignatureFromStream = null;
            viewModel.Signature = null;
        }
    
    }
}
