/*
 * Code-behind for a Xamarin.Forms page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteReportResourcePage : ContentPage
    {
        public SiteReportResourcePage()
        {
            // Builds the page content declared in the XAML.
            InitializeComponent();
        }
    }
}
