/*
 * Connects the signature pad to the view model only while the page is visible. On appearing it
 * gives the view model delegates that clear the pad and export the drawing as PNG bytes. On
 * disappearing it removes those delegates and clears the stored signature.
 */
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.ViewModels;
using VelneTia.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskBriefCompletePage : ContentPage
    {
        public TaskBriefCompletePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var viewModel = BindingContext as TaskBriefCompletePageViewModel;

            // Without a TaskBriefCompletePageViewModel as binding context, no delegates are
            // attached.
            if (viewModel == null)
                return;

            viewModel.ClearSignature = () =>
              {
                  SignatureView.Clear();
              };

            viewModel.SignatureFromStream = async () =>
            {
                // A pad with no points yields null rather than a PNG of a blank canvas.
                if (SignatureView != null && SignatureView.Points != null && SignatureView.Points.Count() > 0)
                {
                    using (var stream = await SignatureView.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png))
                        return await ImageConverter.ReadFully(stream);
                }
                else
                    return await Task.Run<byte[]>(() => { return (byte[])null; });
            };
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            var viewModel = BindingContext as TaskBriefCompletePageViewModel;

            if (viewModel == null)
                return;

            viewModel.ClearSignature = null;
            viewModel.SignatureFromStream = null;

            // The signature is also cleared, so it does not carry over to the page's next
            // appearance.
            viewModel.Signature = null;
        }
    }
}
