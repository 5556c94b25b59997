using System.Collections.Generic;
using VelneTia.Mobile.Controls;
using Xamarin.Forms;

namespace VelneTia.Mobile.Views {
    public partial class AddEmailPage : ContentPage {

        private sealed partial class EmailCellTemplate {
            /// <summary>
            /// Builds one recipient cell: a three-column grid (add icon, name, tick) stacked over a
            /// 1-unit divider. Every resource key used here must resolve or construction throws.
            /// </summary>
            internal object LoadDataTemplate() {
                var grid = new Grid {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10d)
                };
                grid.RowDefinitions.Add(new RowDefinition());
                // The outer columns size to their icons and the middle column takes the remaining
                // width, so long names grow the name area rather than pushing the icons off.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var addIconLayout = new StackLayout {
                    Padding = new Thickness(0d, 0d, 5d, 0d),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                var addIcon = new SvgImage {
                    PathData = (string)FindResource("Add"),
                    BackgroundColor = (Color)FindResource("PrimaryColor"),
                    Foreground = (Color)FindResource("PrimaryTextColor"),
                    WidthRequest = 25d,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                addIconLayout.Children.Add(addIcon);
                // The add icon layout has no Grid.SetColumn call, so it stays in column 0, the
                // default.
                grid.Children.Add(addIconLayout);

                var nameLayout = new StackLayout {
                    Padding = new Thickness(0d, 5d, 0d, 0d),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(nameLayout, 1);
                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.Style = (Style)FindResource("LabelStyle");
                nameLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                nameLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                nameLayout.Children.Add(nameLabel);
                grid.Children.Add(nameLayout);

                var tickLayout = new StackLayout {
                    Padding = new Thickness(5d, 0d, 5d, 0d),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(tickLayout, 2);
                var tickIcon = new SvgImage {
                    PathData = (string)FindResource("Tick")
                };
                // The tick is shown only while the bound item's Selected value is true.
                tickIcon.SetBinding(VisualElement.IsVisibleProperty, "Selected");
                tickIcon.BackgroundColor = (Color)FindResource("PrimaryColor");
                tickIcon.Foreground = (Color)FindResource("AccentColor");
                tickIcon.WidthRequest = 25d;
                tickIcon.HorizontalOptions = LayoutOptions.StartAndExpand;
                tickIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
                tickLayout.Children.Add(tickIcon);
                grid.Children.Add(tickLayout);

                var separator = new BoxView {
                    HeightRequest = 1d,
                    BackgroundColor = (Color)FindResource("AccentColor")
                };

                var rootLayout = new StackLayout {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                rootLayout.Children.Add(grid);
                // The separator is added after the grid so it sits beneath each entry.
                rootLayout.Children.Add(separator);

                return new ViewCell { View = rootLayout };
            }

            /// <summary>
            /// Looks the key up in each element of parentValues in enumeration order, and the first
            /// one whose Resources holds it wins, so a nearer scope can override application
            /// resources.
            /// </summary>
            private object FindResource(string key) {
                if (parentValues != null) {
                    foreach (object parent in parentValues) {
                        if (parent is VisualElement element && element.Resources != null
                            && element.Resources.TryGetValue(key, out object value)) {
                            return value;
                        }
                    }
                }
                // Application resources are only consulted when no element in parentValues defines
                // the key.
                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out object appValue)) {
                    return appValue;
                }
                // A missing key throws instead of returning null, so the casts at the call sites
                // never see null from this method.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
