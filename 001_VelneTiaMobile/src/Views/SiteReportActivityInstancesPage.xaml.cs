/*
 * A Xamarin.Forms page built from compiled XAML that blocks the hardware back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteReportActivityInstancesPage : ContentPage
    {
        public SiteReportActivityInstancesPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page is not popped.
            return true;
        }
    }
}
