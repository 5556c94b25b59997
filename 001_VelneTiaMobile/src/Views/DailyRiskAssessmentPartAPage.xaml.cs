/*
 * Code-behind for a Xamarin.Forms page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyRiskAssessmentPartAPage : ContentPage
    {
        public DailyRiskAssessmentPartAPage()
        {
            // Builds the XAML-declared controls, which cannot be used before this call.
            InitializeComponent();
        }
    }
}
