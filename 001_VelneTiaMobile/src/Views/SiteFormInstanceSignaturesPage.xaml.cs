/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SiteFormInstanceSignaturesPage : ContentPage
	{
		public SiteFormInstanceSignaturesPage ()
		{
			// Builds the XAML-declared controls; they are null until this runs.
			InitializeComponent ();
		}
	}
}
