using VelneTia.Mobile.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEmailPage : ContentPage
    {
        public AddEmailPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the row template for the recipient list: icon, bound name and selection tick in a
        /// three-column grid, with a divider under it.
        /// </summary>
        private DataTemplate CreateEmailItemTemplate()
        {
            // The factory runs once per realised cell, so each row gets its own set of views and
            // none are shared between cells.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10)
                };
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                // The two Auto columns size to the icon and tick, leaving the star middle column
                // to take the rest of the width for the name.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var icon = new SvgImage
                {
                    WidthRequest = 25,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Dynamic resources follow later changes to the app resources, so rows restyle
                // without being rebuilt.
                icon.SetDynamicResource(SvgImage.PathDataProperty, "Settings");
                icon.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");
                icon.SetDynamicResource(SvgImage.ForegroundProperty, "PrimaryTextColor");

                var iconLayout = new StackLayout
                {
                    Padding = new Thickness(0, 0, 5, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                iconLayout.Children.Add(icon);
                // Added with no column set, so it lands in column 0.
                grid.Children.Add(iconLayout);

                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Binds to the item's Name through the cell's binding context.
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelStyle");

                var nameLayout = new StackLayout
                {
                    Padding = new Thickness(0, 5, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(nameLayout, 1);
                nameLayout.Children.Add(nameLabel);
                grid.Children.Add(nameLayout);

                var tick = new SvgImage
                {
                    WidthRequest = 25,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                tick.SetDynamicResource(SvgImage.PathDataProperty, "Tick");
                // Bound to each item's Selected property, so the tick shows only on selected rows
                // and takes no space otherwise.
                tick.SetBinding(VisualElement.IsVisibleProperty, "Selected");
                tick.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");
                tick.SetDynamicResource(SvgImage.ForegroundProperty, "AccentColor");

                var tickLayout = new StackLayout
                {
                    Padding = new Thickness(5, 0, 5, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(tickLayout, 2);
                tickLayout.Children.Add(tick);
                grid.Children.Add(tickLayout);

                var divider = new BoxView
                {
                    HeightRequest = 1
                };
                // Uses the same accent colour as the tick, so the divider and selection mark
                // match.
                divider.SetDynamicResource(VisualElement.BackgroundColorProperty, "AccentColor");

                var rowLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                rowLayout.Children.Add(grid);
                // Added after the grid, so the divider sits under the row content.
                rowLayout.Children.Add(divider);

                return new ViewCell { View = rowLayout };
            });
        }
    }
}
