/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignaturesPage : ContentPage
    {
        public SignaturesPage()
        {
            // Builds the XAML-defined controls; named elements are null before this call.
            InitializeComponent(); 
        } 
    }
}
