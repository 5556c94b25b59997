/*
 * Xamarin.Forms page whose whole layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSiteFormPage : ContentPage
    {
        public AddSiteFormPage()
        {
            // Builds the XAML-defined controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
