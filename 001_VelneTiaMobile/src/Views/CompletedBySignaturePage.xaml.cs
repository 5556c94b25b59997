/*
 * Lends the signature pad to the page's view model only while the page is visible: on appearing it
 * gives the view model a clear action and a function that returns the drawing as PNG bytes; on
 * disappearing it removes both and the stored signature.
 */
using SignaturePad.Forms;
using VelneTia.Mobile.ViewModels;
using VelneTia.Mobile.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompletedBySignaturePage : ContentPage
    {
        public CompletedBySignaturePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A BindingContext of another type makes this cast throw, while null skips the wiring.
            var vm = (CompletedBySignaturePageViewModel)BindingContext;
            if (vm == null)
                return;

            vm.ClearSignature = () => { SignatureView.Clear(); };
            vm.SignatureFromStream = async () =>
            {
                // An empty pad yields null rather than a blank image.
                if (SignatureView != null && SignatureView.Points != null && SignatureView.Points.Count() > 0)
                {
                    using (var stream = await SignatureView.GetImageStreamAsync(SignatureImageFormat.Png, true, true))
                    {
                        return await ImageConverter.ReadFully(stream);
                    }
                }
                return await Task.Run(() => { return (byte[])null; });
            };
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var vm = (CompletedBySignaturePageViewModel)BindingContext;
            if (vm == null)
                return;
            // The delegates capture this page's control, so clearing them drops that reference.
            vm.ClearSignature = null;
            vm.SignatureFromStream = null;
            vm.Signature = null;
        }
    }
}
