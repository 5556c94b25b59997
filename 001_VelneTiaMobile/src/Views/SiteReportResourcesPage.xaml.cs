/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class SiteReportResourcesPage : ContentPage
	{
		public SiteReportResourcesPage ()
		{
			// Builds the XAML-declared controls; anything added later must follow this.
			InitializeComponent ();
		}
	}
}
