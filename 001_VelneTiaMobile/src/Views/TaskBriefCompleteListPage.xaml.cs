/*
 * Code-behind for a Xamarin.Forms content page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TaskBriefCompleteListPage : ContentPage
	{
		public TaskBriefCompleteListPage ()
		{
			// Loads and builds the page's XAML-declared content.
			InitializeComponent ();
		}
	}
}
