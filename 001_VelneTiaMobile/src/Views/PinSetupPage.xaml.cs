/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinSetupPage : ContentPage
    {
        public PinSetupPage()
        {
            // Builds the XAML-defined controls, so it must run before any of them are used.
            InitializeComponent();
        }
    }
}
