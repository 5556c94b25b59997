using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteReportCloseCallPage : ContentPage
    {
        public SiteReportCloseCallPage()
        {
            // Builds the layout from the compiled markup; named controls stay null until then.
            InitializeComponent();
        }
    }
}
