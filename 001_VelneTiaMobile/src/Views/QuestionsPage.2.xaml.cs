using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using VelneTia.Mobile.Controls;
using VelneTia.Mobile.Helpers;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionsPage : ContentPage
    {
        public QuestionsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Page-level Resources win over application Resources; a key missing from both throws
        /// KeyNotFoundException from the application dictionary.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds the view in code; children added later in the root grid draw on top.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("questionsPage", this);
            if (StyleId == null)
                StyleId = "questionsPage";
            questionsPage = this;

            Style = (Style)GetResource("PageStyle");

            var rootGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Error message area
            var exceptionLayout = new StackLayout
            {
                Style = (Style)GetResource("ExceptionStackLayoutStyle"),
                VerticalOptions = LayoutOptions.Start
            };
            var exceptionLabel = new Label
            {
                Style = (Style)GetResource("ExceptionLabelStyle")
            };
            exceptionLayout.Children.Add(exceptionLabel);
            rootGrid.Children.Add(exceptionLayout);

            // Main question screen
            var mainLayout = new StackLayout();
            mainLayout.SetBinding(VisualElement.OpacityProperty, "MainScreenOpacity");

            var questionsLayout = new StackLayout
            {
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var questionsList = new ListViewClickable
            {
                HasUnevenRows = true,
                BackgroundColor = (Color)GetResource("PrimaryColor"),
                IsPullToRefreshEnabled = false,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(LoadQuestionItem)
            };
            questionsList.SetBinding(ListView.ItemsSourceProperty, "Questions");
            questionsList.SetBinding(ListView.IsRefreshingProperty, "IsBusy");
            questionsList.SetBinding(ListView.RefreshCommandProperty, "RefreshDeliveryQuestionsCommand");
            questionsLayout.Children.Add(questionsList);
            mainLayout.Children.Add(questionsLayout);

            var addBoxLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10),
                Orientation = StackOrientation.Vertical
            };
            addBoxLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowAddBox");

            var enterHazardLabel = new Label
            {
                Text = "Enter Hazard",
                FontSize = 10,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)GetResource("LabelStyle"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            addBoxLayout.Children.Add(enterHazardLabel);

            var entryLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            var questionEntry = new Entry
            {
                Style = (Style)GetResource("EntryStyle"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            questionEntry.SetBinding(Entry.TextProperty, "EnteredQuestion");
            entryLayout.Children.Add(questionEntry);

            var enterButton = new Button
            {
                Style = (Style)GetResource("ButtonStyle"),
                Text = "  >  "
            };
            enterButton.SetBinding(Button.CommandProperty, "EnterQuestionCommand");
            entryLayout.Children.Add(enterButton);
            addBoxLayout.Children.Add(entryLayout);
            mainLayout.Children.Add(addBoxLayout);

            var mainButtons = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(10),
                Orientation = StackOrientation.Horizontal
            };
            var addButton = new Button
            {
                Style = (Style)GetResource("ButtonStyle"),
                Text = "   Add   "
            };
            addButton.SetBinding(Button.CommandProperty, "AddCommand");
            addButton.SetBinding(VisualElement.IsVisibleProperty, "AllowAdd");
            mainButtons.Children.Add(addButton);

            var photoButton = new Button
            {
                Style = (Style)GetResource("ButtonStyle"),
                Text = "   Photo   "
            };
            photoButton.SetBinding(Button.CommandProperty, "AddPhotoCommand");
            photoButton.SetBinding(VisualElement.IsVisibleProperty, "ShowAddPhoto");
            mainButtons.Children.Add(photoButton);

            var saveButton = new Button
            {
                Style = (Style)GetResource("ButtonStyle"),
                Text = "   Save   "
            };
            saveButton.SetBinding(Button.CommandProperty, "SaveCommand");
            mainButtons.Children.Add(saveButton);
            mainLayout.Children.Add(mainButtons);
            rootGrid.Children.Add(mainLayout);

            // Control measures panel
            var controlMeasuresPanel = new StackLayout
            {
                Padding = new Thickness(10)
            };
            controlMeasuresPanel.SetBinding(VisualElement.IsVisibleProperty, "ShowControlMeasures");

            var controlMeasuresBorder = new StackLayout
            {
                BackgroundColor = (Color)GetResource("PrimaryTextColor"),
                Padding = new Thickness(2)
            };
            var controlMeasuresContent = new StackLayout
            {
                BackgroundColor = (Color)GetResource("PrimaryColor")
            };

            var controlMeasuresHeader = new StackLayout
            {
                Padding = new Thickness(5)
            };
            var controlMeasuresLabel = new Label
            {
                Text = "Control Measures",
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)GetResource("LabelStyle"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            controlMeasuresHeader.Children.Add(controlMeasuresLabel);
            controlMeasuresContent.Children.Add(controlMeasuresHeader);

            var controlMeasuresListLayout = new StackLayout
            {
                BackgroundColor = (Color)GetResource("PrimaryColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var controlMeasuresList = new ListViewClickable
            {
                BackgroundColor = (Color)GetResource("PrimaryColor"),
                IsPullToRefreshEnabled = false,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(LoadControlMeasureItem)
            };
            controlMeasuresList.SetBinding(ListView.ItemsSourceProperty, "ControlMeasures");
            controlMeasuresList.SetBinding(ListView.IsRefreshingProperty, "IsBusy");
            controlMeasuresList.SetBinding(ListView.RefreshCommandProperty, "RefreshControlMeasuresCommand");
            controlMeasuresListLayout.Children.Add(controlMeasuresList);
            controlMeasuresContent.Children.Add(controlMeasuresListLayout);

            var controlMeasuresButtons = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(10),
                Orientation = StackOrientation.Horizontal
            };
            var addControlMeasuresButton = new Button
            {
                Style = (Style)GetResource("ButtonStyle"),
                Text = "   Add   "
            };
            addControlMeasuresButton.SetBinding(Button.CommandProperty, "AddControlMeasuresCommand");
            controlMeasuresButtons.Children.Add(addControlMeasuresButton);

            var saveControlMeasuresButton = new Button
            {
                Style = (Style)GetResource("ButtonStyle"),
                Text = "   Save   "
            };
            saveControlMeasuresButton.SetBinding(Button.CommandProperty, "SaveControlMeasuresCommand");
            controlMeasuresButtons.Children.Add(saveControlMeasuresButton);
            controlMeasuresContent.Children.Add(controlMeasuresButtons);

            controlMeasuresBorder.Children.Add(controlMeasuresContent);
            controlMeasuresPanel.Children.Add(controlMeasuresBorder);
            rootGrid.Children.Add(controlMeasuresPanel);

            // PPE photo panel
            var ppePhotoPanel = new StackLayout
            {
                Padding = new Thickness(10)
            };
            ppePhotoPanel.SetBinding(VisualElement.IsVisibleProperty, "ShowPPEPhoto");

            var ppePhotoBorder = new StackLayout
            {
                BackgroundColor = (Color)GetResource("PrimaryTextColor"),
                Padding = new Thickness(2)
            };
            var ppePhotoGrid = new Grid
            {
                BackgroundColor = (Color)GetResource("PrimaryColor")
            };
            ppePhotoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            ppePhotoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

            var ppePhoto = new Image();
            ppePhoto.SetBinding(Image.SourceProperty, "PPEPhotoSource");
            ppePhotoGrid.Children.Add(ppePhoto);

            var ppePhotoButtons = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(10),
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(ppePhotoButtons, 1);

            var backButton = new Button
            {
                Style = (Style)GetResource("ButtonStyle"),
                Text = "   Back   "
            };
            backButton.SetBinding(Button.CommandProperty, "CloseAddPhotoCommand");
            ppePhotoButtons.Children.Add(backButton);

            var replaceButton = new Button
            {
                Style = (Style)GetResource("ButtonStyle"),
                Text = "   Replace   "
            };
            replaceButton.SetBinding(Button.CommandProperty, "ReplacePhotoCommand");
            ppePhotoButtons.Children.Add(replaceButton);
            ppePhotoGrid.Children.Add(ppePhotoButtons);

            ppePhotoBorder.Children.Add(ppePhotoGrid);
            ppePhotoPanel.Children.Add(ppePhotoBorder);
            rootGrid.Children.Add(ppePhotoPanel);

            Content = rootGrid;
        }
    }
}
