using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImagePage : ContentPage
	{
		public ImagePage()
		{
			// Builds the XAML layout; DocumentSource, Title and BackCommand bind to the BindingContext.
			InitializeComponent();
		}
	}
}
