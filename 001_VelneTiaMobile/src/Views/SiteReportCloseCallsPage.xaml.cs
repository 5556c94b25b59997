/*
 * Code-behind for a Xamarin.Forms page whose content is declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteReportCloseCallsPage : ContentPage
    {
        public SiteReportCloseCallsPage()
        {
            // Builds the XAML-declared controls, so it must run before any code uses them.
            InitializeComponent();
        }
    }
}
