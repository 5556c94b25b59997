/*
 * Code-behind for a Xamarin.Forms page whose layout is compiled from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DailyRiskAssessmentPartBPage : ContentPage
	{
		public DailyRiskAssessmentPartBPage ()
		{
			// Builds the XAML-declared controls; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
