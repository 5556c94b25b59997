/*
 * Chooses one of four templates from the row's Type; an item that is not an
 * EmailDistributionTypeViewModel, or whose type is Email, gets EmailTemplate.
 */
using VelneTia.Mobile.Enums;
using VelneTia.Mobile.ViewModels;
using Xamarin.Forms;

namespace VelneTia.Mobile.Controls
{
    /// <summary>
    /// Picks the AddEmail row template by the row's EmailDistributionType.
    /// </summary>
    public class EmailDistributionDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DistributionListTemplate { get; set; }

        public DataTemplate EmailTemplate { get; set; }

        public DataTemplate ProjectTemplate { get; set; }

        public DataTemplate NewEmailTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The null-conditional cast yields null for any other item, which matches no case and
            // falls to the default.
            switch ((item as EmailDistributionTypeViewModel)?.Type)
            {
                case EmailDistributionType.DistributionList:
                    return DistributionListTemplate;
                case EmailDistributionType.Project:
                    return ProjectTemplate;
                case EmailDistributionType.NewEmail:
                    return NewEmailTemplate;
                default:
                    // Covers Email and any unlisted type; a template left unset in XAML comes back
                    // as null.
                    return EmailTemplate;
            }
        }
    }
}
