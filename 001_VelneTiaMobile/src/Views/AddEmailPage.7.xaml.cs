using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\AddEmailPage.xaml")]
    public partial class AddEmailPage : ContentPage
    {
        /// <summary>
        /// Parameterless constructor; Xamarin.Forms navigation and XAML instantiation can create
        /// the page this way.
        /// </summary>
        public AddEmailPage()
        {
            // Builds the controls from the compiled markup; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
