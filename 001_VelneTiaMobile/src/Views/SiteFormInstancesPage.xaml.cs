/*
 * Code-behind page that loads its compiled XAML layout and blocks hardware back navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteFormInstancesPage : ContentPage
    {
        public SiteFormInstancesPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press handled, so Xamarin.Forms never pops this page.
            return true;
        }
    }
}
