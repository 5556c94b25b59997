/*
 * Compiled-XAML page that handles the hardware back button itself instead of navigating back.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SiteReportListPage : ContentPage
	{
		public SiteReportListPage ()
		{
			InitializeComponent ();
		}

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
    }
}
