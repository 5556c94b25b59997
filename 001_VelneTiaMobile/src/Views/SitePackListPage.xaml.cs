/*
 * Xamarin.Forms page built from compiled XAML that blocks hardware back-button navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SitePackListPage : ContentPage
    {
        public SitePackListPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returning true marks the back press as handled, so the page stays open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
