/*
 * Page code-behind that loads its compiled XAML and blocks the hardware back button.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProjectsPage : ContentPage
	{
		public ProjectsPage()
		{
			InitializeComponent();
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true marks the press as handled, so the page is never popped.
			return true;
		}
	}
}
