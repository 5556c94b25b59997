/*
 * Code-behind for a page whose XAML is compiled at build time; the constructor just loads that
 * markup.
 */
using VelneTia.Mobile.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteReportSnagsPage : ContentPage
    {
        public SiteReportSnagsPage()
        {
            // Named elements from the XAML stay null until this call builds them.
            InitializeComponent();
        }
    }
}
