/*
 * Content page built from compiled XAML that stops the hardware back button from leaving it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenSnagsPage : ContentPage
    {
        public OpenSnagsPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // True tells Xamarin.Forms the press was handled, so no page is popped.
            return true;
        }
    }
}
