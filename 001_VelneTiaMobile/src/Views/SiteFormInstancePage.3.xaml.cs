using VelneTia.Mobile.Controls;
using VelneTia.Mobile.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteFormInstancePage : ContentPage
    {
        private DataTemplate CreatePhotoItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var deleteIcon = new SvgImage
                {
                    HeightRequest = 20d,
                    WidthRequest = 20d,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                deleteIcon.SetValue(SvgImage.ForegroundProperty, Color.Red);
                // Bound to the page, not the item, so every row reads the same Complete flag; the
                // icon shows only while the form is not complete.
                deleteIcon.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("BindingContext.SiteFormInstance.Complete", converter: new InverseBoolConverter(), source: this));
                // If the Close key is missing from both page and application resources, PathData
                // gets null.
                deleteIcon.PathData = (string)FindStaticResource("Close");

                var deleteTap = new TapGestureRecognizer();
                // The command comes from the page's view model because each row's binding context
                // is the photo item, which has no such command.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DeletePhotoCommand", source: this));
                // Binding "." passes the photo item itself, so the command knows which photo to
                // delete.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                deleteIcon.GestureRecognizers.Add(deleteTap);
                grid.Children.Add(deleteIcon);

                var photo = new Image
                {
                    HeightRequest = 100d
                };
                // Row 0 holds the delete icon above the photo.
                Grid.SetRow(photo, 1);
                photo.SetBinding(Image.SourceProperty, new Binding("ImageSource"));

                var photoTap = new TapGestureRecognizer();
                photoTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.PhotoPressedCommand", source: this));
                photoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                photo.GestureRecognizers.Add(photoTap);
                grid.Children.Add(photo);

                return grid;
            });
        }

        /// <summary>
        /// Page resources win over application resources with the same key; returns null when
        /// neither has it.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
