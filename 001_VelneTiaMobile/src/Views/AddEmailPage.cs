namespace VelneTia.Mobile.Views
{
	using System.Runtime.CompilerServices;
	using System.Security;
	using Xamarin.Forms;
	using Xamarin.Forms.Internals;
	using Xamarin.Forms.PlatformConfiguration;

	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddEmailPage : ContentPage
	{
	}
}
