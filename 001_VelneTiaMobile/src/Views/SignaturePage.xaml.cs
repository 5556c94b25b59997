/*
 * Links the signature pad to its view model while the page is visible. On appearing, it gives the
 * view model delegates that clear the pad and export its strokes as PNG bytes; on disappearing, it
 * removes them and the stored signature.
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
	public partial class SignaturePage : ContentPage
	{
		public SignaturePage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			var viewModel = (SignaturePageViewModel)BindingContext;
			if (viewModel == null)
			{
				return;
			}

			viewModel.ClearSignature = () =>
			{
                SignatureView.Clear();
			};

			viewModel.SignatureFromStream = async () =>
			{
				// With no drawn points, the delegate yields null instead of an image, so an empty
				// pad produces no signature bytes.
				if (SignatureView != null && SignatureView.Points != null && SignatureView.Points.Count() > 0)
				{
				using (var image = await SignatureView.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png))                
					{
						return await ImageConverter.ReadFully(image);
					}
				}
				else
				{
					return await Task.Run<byte[]>(() => { return (byte[])null; });
				}
			};

		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			var viewModel = (SignaturePageViewModel)BindingContext;
			if (viewModel == null)
			{
				return;
			}

			// Removing the delegates stops the view model from reaching this page's pad once it is
			// off screen.
			viewModel.ClearSignature = null;
			viewModel.SignatureFromStream = null;
			viewModel.Signature = null;
		}
	}
}
