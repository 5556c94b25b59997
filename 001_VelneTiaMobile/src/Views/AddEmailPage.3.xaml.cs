namespace VelneTia.Mobile.Views
{
    using VelneTia.Mobile.Controls;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEmailPage : ContentPage
    {
        /// <summary>
        /// Builds a fresh set of views for one row on each call. Bindings resolve against the row's
        /// item, which needs Name and Selected properties.
        /// </summary>
        private ViewCell CreateEmailCell()
        {
            var cellLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10)
            };
            grid.RowDefinitions.Add(new RowDefinition());
            // Icon and tick columns size to their content, and the middle column takes the
            // remaining width. A long name therefore cannot push the tick off the row.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var iconLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 5, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Casting a missing Color key to Color throws, because null cannot be unboxed. Missing
            // string or Style keys only yield null.
            var documentIcon = new SvgImage
            {
                PathData = (string)FindResource("DocumentIcon"),
                BackgroundColor = (Color)FindResource("PrimaryColor"),
                Foreground = (Color)FindResource("PrimaryTextColor"),
                WidthRequest = 25d,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            iconLayout.Children.Add(documentIcon);
            // No column is set here, so the icon stays in the default column 0.
            grid.Children.Add(iconLayout);

            var nameLayout = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Attached column values can be set before the view is added to the grid.
            Grid.SetColumn(nameLayout, 1);
            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, "Name");
            nameLabel.Style = (Style)FindResource("LabelStyle");
            nameLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            nameLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            nameLayout.Children.Add(nameLabel);
            grid.Children.Add(nameLayout);

            var tickLayout = new StackLayout
            {
                Padding = new Thickness(5, 0, 5, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(tickLayout, 2);
            var tickIcon = new SvgImage
            {
                PathData = (string)FindResource("Tick")
            };
            // The tick shows only while the item's Selected is true, and it is hidden otherwise.
            tickIcon.SetBinding(VisualElement.IsVisibleProperty, "Selected");
            tickIcon.BackgroundColor = (Color)FindResource("PrimaryColor");
            tickIcon.Foreground = (Color)FindResource("AccentColor");
            tickIcon.WidthRequest = 25d;
            tickIcon.HorizontalOptions = LayoutOptions.StartAndExpand;
            tickIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
            tickLayout.Children.Add(tickIcon);
            grid.Children.Add(tickLayout);

            cellLayout.Children.Add(grid);

            var separator = new BoxView
            {
                HeightRequest = 1d,
                BackgroundColor = (Color)FindResource("AccentColor")
            };
            // Added after the grid in the vertical stack, so the one-unit line sits below each
            // row.
            cellLayout.Children.Add(separator);

            return new ViewCell { View = cellLayout };
        }

        /// <summary>
        /// Looks in the page's own resources first, so a page key hides an application key of the
        /// same name. Returns null when neither has the key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
