/*
 * A Xamarin.Forms page whose layout comes from its XAML, which the attribute compiles at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveriesPage : ContentPage
    {
        public DeliveriesPage()
        {
            // Builds the XAML-defined controls, so named elements are only usable after this call.
            InitializeComponent();
        }
    }
}
