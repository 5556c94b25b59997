/*
 * Builds in code the two row templates that the page's markup chooses between, for distribution
 * lists and for projects, and registers them as page resources. Each template produces a ViewCell.
 * The cell holds a three-column grid with an icon, the bound Name, and a tick shown while the
 * item's Selected is true, above a one-unit accent divider. The distribution-list row reads its
 * colours, icon paths and label style once, through FindResource. The project row instead attaches
 * dynamic resource references, so its look follows later changes to those keys.
 */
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
            // The distribution-list and project rows are built in code. They must be page
            // resources before the markup's template selector looks them up.
            Resources.Add("distributionListTemplate", new DataTemplate(CreateDistributionListCell));
            Resources.Add("projectTemplate", CreateProjectTemplate());
            InitializeComponent();
        }

        /// <summary>
        /// The DataTemplate calls this each time the list needs a new distribution-list row, so
        /// every row gets its own control tree. Resource values are copied into the controls at
        /// that moment and are not refreshed afterwards.
        /// </summary>
        private ViewCell CreateDistributionListCell()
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
            // One row and three columns. The outer two columns size to their content (the icon and
            // the tick), and the middle one takes whatever width is left for the name.
            grid.RowDefinitions.Add(new RowDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var iconLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 5, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The Color casts unbox the looked-up value, so PrimaryColor and PrimaryTextColor must
            // resolve. FindResource returns null for a missing key, and null cannot be unboxed to
            // a struct. A missing string key only leaves PathData null.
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
            // No Grid.SetColumn call here, so the icon stack falls into column 0, row 0 by
            // default.
            grid.Children.Add(iconLayout);

            var nameLayout = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(nameLayout, 1);
            var nameLabel = new Label();
            // The binding resolves against the cell's binding context, which is the list item
            // shown in this row.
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
            // The tick is visible only while the bound item's Selected value is true.
            tickIcon.SetBinding(VisualElement.IsVisibleProperty, "Selected");
            tickIcon.BackgroundColor = (Color)FindResource("PrimaryColor");
            tickIcon.Foreground = (Color)FindResource("AccentColor");
            tickIcon.WidthRequest = 25d;
            tickIcon.HorizontalOptions = LayoutOptions.StartAndExpand;
            tickIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
            tickLayout.Children.Add(tickIcon);
            grid.Children.Add(tickLayout);

            cellLayout.Children.Add(grid);

            // This sits below the grid in the vertical cell stack and draws a one-unit line
            // between rows.
            var separator = new BoxView
            {
                HeightRequest = 1d,
                BackgroundColor = (Color)FindResource("AccentColor")
            };
            cellLayout.Children.Add(separator);

            return new ViewCell { View = cellLayout };
        }

        /// <summary>
        /// Searches this page's Resources first and then the current application's, returning the
        /// first match. A page entry therefore hides an application entry with the same key.
        /// Returns null when neither dictionary has the key or there is no current application.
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

        private DataTemplate CreateProjectTemplate()
        {
            // The factory runs once per row created. Unlike the distribution-list cell, every
            // styled property here is set with SetDynamicResource. Those values are resolved
            // through the element's resource lookup and re-applied if the value under the key is
            // later replaced.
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
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var icon = new SvgImage
                {
                    WidthRequest = 25,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The slot and sizing match the distribution-list icon, but the path data comes
                // from the Settings key.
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
                grid.Children.Add(iconLayout);

                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                // The style is a dynamic reference too, so replacing the LabelStyle resource
                // restyles labels that already exist.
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
                // This one is a data binding, not a resource, so visibility follows the item's
                // Selected flag.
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
                // Only the colour is resource-driven; the one-unit height is fixed.
                divider.SetDynamicResource(VisualElement.BackgroundColorProperty, "AccentColor");

                var rowLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Grid first, then divider, giving the same stacked shape as the distribution-list
                // cell.
                rowLayout.Children.Add(grid);
                rowLayout.Children.Add(divider);

                return new ViewCell { View = rowLayout };
            });
        }
    }
}
