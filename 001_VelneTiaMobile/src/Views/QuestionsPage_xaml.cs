using System.Collections.Generic;
using VelneTia.Mobile.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace VelneTia.Mobile.Views
{
    public partial class QuestionsPage : ContentPage
    {
        /// <summary>
        /// Builds one list row per chosen control measure; the row's binding context is the measure
        /// itself, shown as text with a tappable cross.
        /// </summary>
        private sealed class ControlMeasureTemplate
        {
            internal object[] parentValues;
            internal QuestionsPage root;

            public ControlMeasureTemplate()
            {
            }

            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // Each row gets its own name scope, so names inside one row never clash with
                // another row's.
                NameScope.SetNameScope(cell, new NameScope());

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10d)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var label = new Label();
                Grid.SetColumn(label, 0);
                label.SetBinding(Label.TextProperty, new Binding("."));
                label.Style = (Style)FindResource("LabelStyle");
                label.HorizontalOptions = LayoutOptions.Start;
                label.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(label);

                var closeImage = new SvgImage();
                Grid.SetColumn(closeImage, 1);
                closeImage.PathData = (string)FindResource("Cross");
                closeImage.BackgroundColor = (Color)FindResource("PrimaryColor");
                closeImage.SetValue(SvgImage.ForegroundProperty, Color.Red);
                closeImage.WidthRequest = 15d;
                closeImage.HorizontalOptions = LayoutOptions.End;
                closeImage.VerticalOptions = LayoutOptions.Center;

                var closeMeasureTapGestureRecognizer = new TapGestureRecognizer();
                closeMeasureTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.ControlMeasureSelectedCommand", source: root.FindByName("questionsPage")));
                // The measure itself is passed as the parameter, telling the command which measure
                // to remove.
                closeMeasureTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                closeImage.GestureRecognizers.Add(closeMeasureTapGestureRecognizer);
                grid.Children.Add(closeImage);

                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Looks through parentValues in order, so the first element defining the key wins,
            /// then falls back to application resources.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;

                // A missing key fails at template load rather than yielding a null style or
                // colour.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
