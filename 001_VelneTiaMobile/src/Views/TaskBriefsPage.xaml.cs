/*
 * A Xamarin.Forms page built from compiled XAML; returning true from the back-button override
 * keeps the hardware back button from leaving it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskBriefsPage : ContentPage
    {
        public TaskBriefsPage()
        {
            // Builds the elements defined in XAML; named controls stay unset until this runs.
            InitializeComponent();
        }

        // Disable back button
        protected override bool OnBackButtonPressed() => true;
    }
}
