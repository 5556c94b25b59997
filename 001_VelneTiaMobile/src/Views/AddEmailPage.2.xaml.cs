using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlFilePath("Views\\AddEmailPage.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEmailPage : ContentPage
    {
        // Fields
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private ContentPage addEmailPage;

        // Methods
        private void __InitComponentRuntime() 
        {
#pragma warning disable CS0641, CS1718, CS1690
            this.LoadFromXaml(typeof(AddEmailPage));
            
            this.addEmailPage = this.FindByName<ContentPage>("addEmailPage");
#pragma warning restore CS0641, CS1718, CS1690
        }
    }
}
