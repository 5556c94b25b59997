/*
 * Code-behind for a page whose content comes entirely from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SiteReportQuestionsPage : ContentPage
	{
		public SiteReportQuestionsPage()
		{
			// Builds the controls declared in the page's XAML.
			InitializeComponent();
		}
	}
}
