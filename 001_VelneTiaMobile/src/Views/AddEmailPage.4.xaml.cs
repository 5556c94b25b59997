using Prism.Navigation;
using VelneTia.Mobile.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEmailPage : ContentPage
    {
        private sealed partial class g
        {
            /// <summary>
            /// Builds one contact row per call, so each row gets its own view tree. Layout: icon on
            /// the left across both rows, name above address in the middle, tick on the right
            /// across both rows, then a divider.
            /// </summary>
            internal object LoadDataTemplate()
            {
                object Resource(string key)
                {
                    // Walks the enclosing elements in order, so the first resource dictionary that
                    // defines the key wins and can override the app-wide value.
                    foreach (object parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                            return value;
                    }
                    // Falls back to the app resources. A key missing there too throws rather than
                    // returning null, and the casts below also throw if a resource holds the wrong
                    // type.
                    return Application.Current.Resources[key];
                }

                ViewCell viewCell = new ViewCell();

                StackLayout stackLayout5 = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                Grid grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10.0)
                };
                // Two equal rows: the name goes in row 0 and the address in row 1.
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());
                // The outer columns size to their 25-wide images, and the middle column takes the
                // remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                StackLayout stackLayout = new StackLayout
                {
                    Padding = new Thickness(0.0, 0.0, 5.0, 0.0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Spans both rows so the icon stays centred beside the name and address instead of
                // lining up with the name only.
                Grid.SetRowSpan(stackLayout, 2);

                SvgImage svgImage = new SvgImage();
                // The icon shape comes from each contact's data, while the tick below uses one
                // fixed shape from the resources.
                svgImage.SetBinding(SvgImage.PathDataProperty, "ContactIcon");
                svgImage.BackgroundColor = (Color)Resource("PrimaryColor");
                svgImage.Foreground = (Color)Resource("PrimaryTextColor");
                svgImage.WidthRequest = 25.0;
                svgImage.HorizontalOptions = LayoutOptions.FillAndExpand;
                svgImage.VerticalOptions = LayoutOptions.FillAndExpand;
                stackLayout.Children.Add(svgImage);
                grid.Children.Add(stackLayout);

                StackLayout stackLayout2 = new StackLayout
                {
                    Padding = new Thickness(0.0, 5.0, 0.0, 0.0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(stackLayout2, 1);

                Label label = new Label();
                label.SetBinding(Label.TextProperty, "Name");
                label.Style = (Style)Resource("LabelStyle");
                label.HorizontalOptions = LayoutOptions.StartAndExpand;
                label.VerticalOptions = LayoutOptions.CenterAndExpand;
                stackLayout2.Children.Add(label);
                grid.Children.Add(stackLayout2);

                StackLayout stackLayout3 = new StackLayout
                {
                    Padding = new Thickness(0.0, 5.0, 0.0, 0.0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(stackLayout3, 1);
                Grid.SetColumn(stackLayout3, 1);

                Label label2 = new Label();
                label2.SetBinding(Label.TextProperty, "Value");
                label2.Style = (Style)Resource("LabelStyle");
                label2.HorizontalOptions = LayoutOptions.StartAndExpand;
                label2.VerticalOptions = LayoutOptions.CenterAndExpand;
                stackLayout3.Children.Add(label2);
                grid.Children.Add(stackLayout3);

                StackLayout stackLayout4 = new StackLayout
                {
                    Padding = new Thickness(5.0, 0.0, 5.0, 0.0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRowSpan(stackLayout4, 2);
                Grid.SetColumn(stackLayout4, 2);

                SvgImage svgImage2 = new SvgImage();
                // The tick path is set once, and only its visibility follows the row's Selected
                // value, so the cell keeps its width whether or not the row is selected.
                svgImage2.PathData = (string)Resource("Tick");
                svgImage2.SetBinding(VisualElement.IsVisibleProperty, "Selected");
                svgImage2.BackgroundColor = (Color)Resource("PrimaryColor");
                svgImage2.Foreground = (Color)Resource("AccentColor");
                svgImage2.WidthRequest = 25.0;
                svgImage2.HorizontalOptions = LayoutOptions.StartAndExpand;
                svgImage2.VerticalOptions = LayoutOptions.CenterAndExpand;
                stackLayout4.Children.Add(svgImage2);
                grid.Children.Add(stackLayout4);

                stackLayout5.Children.Add(grid);

                // The one-unit-high bar sits under the grid in the outer stack and draws the
                // divider between rows.
                BoxView boxView = new BoxView
                {
                    HeightRequest = 1.0
                };
                boxView.BackgroundColor = (Color)Resource("AccentColor");
                stackLayout5.Children.Add(boxView);

                viewCell.View = stackLayout5;
                return viewCell;
            }
        }
    }
}
