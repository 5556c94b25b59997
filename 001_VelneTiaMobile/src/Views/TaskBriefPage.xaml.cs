/*
 * Xamarin.Forms page defined in XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskBriefPage : ContentPage
    {
        public TaskBriefPage()
        {
            // Creates the XAML-declared controls before anything uses them.
            InitializeComponent();
        }
    }
}
