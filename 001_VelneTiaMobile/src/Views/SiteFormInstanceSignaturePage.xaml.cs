/*
 * Lends the view model two callbacks while the page is shown: one clears the signature pad, and
 * one returns the drawing as PNG bytes. Leaving the page detaches both callbacks and drops the
 * stored signature.
 */
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SiteFormInstanceSignaturePage : ContentPage
	{
		public SiteFormInstanceSignaturePage()
		{
			InitializeComponent();
		}

        protected override void OnAppearing()
        {
			base.OnAppearing();

			var vm = (SiteFormInstanceSignaturePageViewModel)BindingContext;
			if (vm != null)
			{
				vm.ClearSignature = () => this.SignatureView.Clear();
				// Gives null when the pad has no points, so an empty pad produces no image bytes.
				vm.SignatureFromStream = async () =>
				{
					if (SignatureView != null && SignatureView.Points != null && SignatureView.Points.Count() > 0)
					{
						using (var stream = await SignatureView.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png))
						{
							return await ImageConverter.ReadFully(stream);
						}
					}
					return await Task.Run(() => { return (byte[])null; });
				};
			}
		}

        protected override void OnDisappearing()
        {
			base.OnDisappearing();

			var vm = (SiteFormInstanceSignaturePageViewModel)BindingContext;
			if (vm != null)
			{
				// Clearing these stops the view model from holding on to this page's pad after it
				// disappears.
				vm.ClearSignature = null;
				vm.SignatureFromStream = null;
				vm.Signature = null;
			}
		}
	}
}
