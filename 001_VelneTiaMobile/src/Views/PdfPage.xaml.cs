/*
 * Xamarin.Forms page whose content comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views {
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfPage : ContentPage {
        
        public PdfPage() {
            // Loads the XAML-declared elements; without it the page stays empty.
            this.InitializeComponent();
        }
    }
}
