using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEmailPage : ContentPage
    {
        public AddEmailPage()
        {
            // Builds the XAML layout; named element fields stay null before this.
            InitializeComponent();
        }
    }
}
