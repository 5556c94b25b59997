/*
 * Code-behind for a Xamarin.Forms page whose content comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PhotoPage : ContentPage
	{
		public PhotoPage ()
		{
			// Builds the XAML-declared controls.
			InitializeComponent();
		}
	}
}
