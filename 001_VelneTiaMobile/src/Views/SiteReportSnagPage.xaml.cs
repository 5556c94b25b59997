/*
 * Builds a snag-report form entirely in code and binds every value, command and visibility flag by
 * property name to the page's binding context. The Published flag locks the form: through
 * NotPublished it disables the date, time, photo and priority sections and the Save button, and it
 * makes the location entry and both editors read-only. Styles, colours and icon paths come from
 * the application resource dictionary, so those keys must exist before the page is constructed.
 */
using VelneTia.Mobile.Controls;
using VelneTia.Mobile.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media.Abstractions;
using Plugin.Media;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteReportSnagPage : ContentPage
    {
        public SiteReportSnagPage()
        {
            // Builds the layout in code (below); there is no markup for this page.
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Style = StaticResource<Style>("PageStyle");

            var exceptionPanel = new StackLayout
            {
                Style = StaticResource<Style>("ExceptionStackLayoutStyle"),
                VerticalOptions = LayoutOptions.Start
            };
            exceptionPanel.Children.Add(new Label { Style = StaticResource<Style>("ExceptionLabelStyle") });

            // Date and time side by side
            var dateTimeRow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StaticResource<Color>("PrimaryColor"),
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5)
            };

            var dateSection = Section();
            dateSection.SetBinding(VisualElement.IsEnabledProperty, NotPublished());
            dateSection.Children.Add(FieldLabel("Date *"));
            var datePicker = new DatePicker
            {
                Style = StaticResource<Style>("DatePickerStyle"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            datePicker.SetBinding(DatePicker.DateProperty, "ReportDate");
            dateSection.Children.Add(datePicker);
            dateTimeRow.Children.Add(dateSection);

            var timeSection = Section();
            timeSection.SetBinding(VisualElement.IsEnabledProperty, NotPublished());
            timeSection.Children.Add(FieldLabel("Time *"));
            var timePicker = new TimePicker
            {
                Style = StaticResource<Style>("TimePickerStyle"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            timePicker.SetBinding(TimePicker.TimeProperty, "ReportTime");
            timeSection.Children.Add(timePicker);
            dateTimeRow.Children.Add(timeSection);

            // Location
            var locationSection = Section();
            locationSection.Children.Add(FieldLabel("Location *"));
            var locationEntry = new Entry
            {
                Style = StaticResource<Style>("EntryStyle"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            locationEntry.SetBinding(Entry.TextProperty, "Location");
            locationEntry.SetBinding(InputView.IsReadOnlyProperty, "Published");
            locationSection.Children.Add(locationEntry);

            // Photo
            var photoSection = Section();
            photoSection.SetBinding(VisualElement.IsEnabledProperty, NotPublished());
            var photoTap = new TapGestureRecognizer();
            photoTap.SetBinding(TapGestureRecognizer.CommandProperty, "PhotosCommand");
            photoSection.GestureRecognizers.Add(photoTap);
            photoSection.Children.Add(FieldLabel("Insert photo"));
            var cameraIcon = new SvgImage { PathData = StaticResource<string>("CameraIcon") };
            cameraIcon.SetBinding(SvgImage.ForegroundProperty, "CameraIconColor");
            photoSection.Children.Add(cameraIcon);
            var photo = new Image();
            photo.SetBinding(Image.SourceProperty, "PhotoTakenSource");
            photoSection.Children.Add(photo);
            photoSection.Children.Add(new ActivityIndicator
            {
                Style = StaticResource<Style>("ActivityIndicatorStyle"),
                Color = Color.Black
            });

            // Snag detail
            var detailSection = Section();
            detailSection.Children.Add(FieldLabel("Snag detail/defect found *"));
            detailSection.Children.Add(TextEditor("SnagDetail"));

            // Close out
            var closeOutSection = Section();
            closeOutSection.Children.Add(FieldLabel("To be closed out by *"));
            closeOutSection.Children.Add(TextEditor("ToBeClosedOutBy"));

            // Priority
            var prioritySection = Section();
            prioritySection.SetBinding(VisualElement.IsEnabledProperty, NotPublished());
            prioritySection.Children.Add(FieldLabel("Priority *"));
            var priorityOptions = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = StaticResource<Color>("PrimaryColor")
            };
            priorityOptions.Children.Add(PriorityOption("Low", "PriorityLow"));
            priorityOptions.Children.Add(PriorityOption("Medium", "PriorityMedium"));
            priorityOptions.Children.Add(PriorityOption("High", "PriorityHigh"));
            prioritySection.Children.Add(priorityOptions);

            var fields = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StaticResource<Color>("PrimaryColor")
            };
            fields.Children.Add(dateTimeRow);
            fields.Children.Add(locationSection);
            fields.Children.Add(photoSection);
            fields.Children.Add(detailSection);
            fields.Children.Add(closeOutSection);
            fields.Children.Add(prioritySection);

            var scroll = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StaticResource<Color>("PrimaryColor"),
                Content = fields
            };

            // Buttons
            var buttons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = StaticResource<Color>("PrimaryColor")
            };
            var cancelButton = new Button
            {
                Style = StaticResource<Style>("ButtonStyle"),
                Text = "     Cancel     "
            };
            cancelButton.SetBinding(Button.CommandProperty, "BackCommand");
            buttons.Children.Add(cancelButton);
            var saveButton = new Button
            {
                Style = StaticResource<Style>("ButtonStyle"),
                Text = "     Save     "
            };
            saveButton.SetBinding(Button.CommandProperty, "SaveCommand");
            saveButton.SetBinding(VisualElement.IsEnabledProperty, NotPublished());
            buttons.Children.Add(saveButton);

            var body = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StaticResource<Color>("PrimaryColor"),
                Padding = new Thickness(20)
            };
            body.Children.Add(scroll);
            body.Children.Add(buttons);

            var main = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StaticResource<Color>("PrimaryColor")
            };
            main.Children.Add(exceptionPanel);
            main.Children.Add(body);

            var root = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StaticResource<Color>("PrimaryColor")
            };
            root.Children.Add(main);
            root.Children.Add(new ActivityIndicator { Style = StaticResource<Style>("ActivityIndicatorStyle") });

            Content = root;
        }

        /// <summary>
        /// A missing key throws from the dictionary indexer, and a value of another type throws on
        /// the cast.
        /// </summary>
        static T StaticResource<T>(string key) => (T)Application.Current.Resources[key];

        /// <summary>
        /// Inverts Published so that bound controls are enabled only while the report is
        /// unpublished.
        /// </summary>
        static Binding NotPublished() => new Binding("Published", converter: new InverseBoolConverter());

        static StackLayout Section() => new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = StaticResource<Color>("PrimaryColor"),
            Padding = new Thickness(0, 0, 0, 10)
        };

        static Label FieldLabel(string text) => new Label
        {
            Text = text,
            Style = StaticResource<Style>("LabelStyle"),
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center
        };

        static Editor TextEditor(string path)
        {
            var editor = new Editor
            {
                Style = StaticResource<Style>("EditorStyle"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 100
            };
            editor.SetBinding(Editor.TextProperty, path);
            // Both editors share this read-only rule, so the snag detail and close-out texts stay
            // visible but cannot be edited once published.
            editor.SetBinding(InputView.IsReadOnlyProperty, "Published");
            return editor;
        }

        static StackLayout PriorityOption(string priority, string selectedPath)
        {
            var option = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StaticResource<Color>("PrimaryColor")
            };
            option.Children.Add(new Label
            {
                Text = priority,
                Style = StaticResource<Style>("LabelStyle"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            });

            // The Grid places the white box and the tick in the same cell, so the tick draws on
            // top of the box.
            var checkBox = new Grid { Padding = new Thickness(5) };
            // The parameter is the displayed text, so tapping the "Medium" box sends "Medium" to
            // the shared PriorityCommand.
            var tap = new TapGestureRecognizer { CommandParameter = priority };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "PriorityCommand");
            checkBox.GestureRecognizers.Add(tap);
            checkBox.Children.Add(new BoxView
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                WidthRequest = 30
            });
            var tick = new SvgImage
            {
                Foreground = StaticResource<Color>("AccentColor"),
                HeightRequest = 20,
                WidthRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                PathData = StaticResource<string>("Tick")
            };
            // selectedPath names a bool property, and the tick shows only while it is true.
            tick.SetBinding(VisualElement.IsVisibleProperty, selectedPath);
            checkBox.Children.Add(tick);
            option.Children.Add(checkBox);

            return option;
        }
    }
}
