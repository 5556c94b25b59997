/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailListPage : ContentPage
    {
        public EmailListPage()
        {
            // Builds the controls declared in XAML; without it the page shows nothing.
            InitializeComponent();
        }
    }
}
