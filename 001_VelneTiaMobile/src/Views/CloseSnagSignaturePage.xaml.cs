/*
 * Hands the view model two delegates while the page is visible: one clears the signature pad, and
 * one renders the drawn strokes as PNG bytes. When the page disappears it sets both delegates and
 * the view model's Signature to null.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SignaturePad.Forms;
using VelneTia.Mobile.ViewModels;
using VelneTia.Mobile.Helpers;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloseSnagSignaturePage : ContentPage
    {
        public CloseSnagSignaturePage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // With no view model of this type, nothing is wired and the delegates stay unset.
            if (!(this.BindingContext is CloseSnagSignaturePageViewModel vm))
                return;


            vm.ClearSignature = () => { SignatureView.Clear(); };
            vm.SignatureFromStream = async () =>
            {
                // If no strokes are drawn, no image is rendered and the delegate yields null.
                if (SignatureView != null && SignatureView.Points != null && SignatureView.Points.Count() > 0)
                {
                    // The stream is disposed once ReadFully has read it.
                    using(Stream imageStream = await SignatureView.GetImageStreamAsync(SignatureImageFormat.Png, true, true))
                    {
                        return await ImageConverter.ReadFully(imageStream);
                    }
                }
                return await Task.Run<byte[]>(() => { return (byte[])null; });
            };
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (!(this.BindingContext is CloseSnagSignaturePageViewModel vm))
                return;
            // These delegates capture SignatureView, so nulling them drops the view model's hold
            // on the page's control.
            vm.ClearSignature = null;
            vm.SignatureFromStream = null;
            vm.Signature = null;
        }
    }
}
