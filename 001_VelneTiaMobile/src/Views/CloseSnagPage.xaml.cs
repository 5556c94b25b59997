/*
 * Xamarin.Forms page code-behind whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloseSnagPage : ContentPage
    {
        public CloseSnagPage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
