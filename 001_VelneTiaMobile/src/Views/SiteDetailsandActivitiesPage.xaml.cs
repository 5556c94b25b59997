/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time; it only loads that
 * markup.
 */
using VelneTia.Mobile.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteDetailsandActivitiesPage : ContentPage
    {
        public SiteDetailsandActivitiesPage()
        {
            // Builds the controls declared in the XAML, so this must run before the page's
            // elements are used.
            InitializeComponent();
        }
    }
}
