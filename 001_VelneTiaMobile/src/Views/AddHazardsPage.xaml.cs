/*
 * Code-behind for a XAML-compiled page whose constructor only loads its markup.
 */
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddHazardsPage : ContentPage
	{
		public AddHazardsPage()
		{
			// Without this call, none of the page's XAML controls are created.
			this.InitializeComponent();            
			
		}
	}
}
