/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using VelneTia.Mobile.ViewModels;
using VelneTia.Mobile.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivitiesPage : ContentPage
    {

        public ActivitiesPage()
        {
            // Builds the XAML-defined elements, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
