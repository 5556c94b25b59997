/*
 * Code-behind for a Xamarin.Forms page whose content is declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SiteReportNotesPage : ContentPage
	{
		public SiteReportNotesPage ()
		{
			// Builds the XAML-declared controls, so it must run before they are accessed.
			InitializeComponent ();
		}
	}
}
