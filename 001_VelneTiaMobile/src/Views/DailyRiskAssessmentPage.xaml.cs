/*
 * Code-behind for a XAML content page whose constructor only loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DailyRiskAssessmentPage : ContentPage
	{
		public DailyRiskAssessmentPage ()
		{
			// Creates the XAML-declared controls, which exist only after this call.
			InitializeComponent ();
		}
	}
}
