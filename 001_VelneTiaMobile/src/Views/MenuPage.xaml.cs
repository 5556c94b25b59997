/*
 * Builds the master-detail menu page, giving the menu a slide-out icon and keeping it beside the
 * detail in portrait.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : MasterDetailPage
    {
        public MenuPage()
        {
            InitializeComponent();
            Master.Icon = "slideout.png";
            MasterBehavior = MasterBehavior.SplitOnPortrait;
            // On iOS, swiping no longer opens or closes the menu.
            if(Device.RuntimePlatform == "iOS")
                IsGestureEnabled = false;
        }
    }
}
