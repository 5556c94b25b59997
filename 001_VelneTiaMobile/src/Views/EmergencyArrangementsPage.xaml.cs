/*
 * Xamarin.Forms page whose whole layout comes from its compiled XAML, with no code-behind logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EmergencyArrangementsPage : ContentPage
	{
		public EmergencyArrangementsPage ()
		{
			// Builds the XAML-defined controls; named elements stay null until this call runs.
			InitializeComponent ();
		}
	}
}
