/*
 * Code-behind for a Xamarin.Forms content page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteReportActivityInstancePage : ContentPage
    {
        public SiteReportActivityInstancePage()
        {
            // Builds the controls declared in the XAML, so any code that uses them must run after
            // this call.
            InitializeComponent();
        }
    }
}
