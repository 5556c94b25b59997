/*
 * Builds each row of the questions list in code instead of XAML: a grid with the question text on
 * top, an image and a strip of answer tiles in the middle, and a notes editor at the bottom.
 * LoadQuestionItem lays out the row. CreateOptionGrid and CreateOptionLabel make the tappable
 * tiles. GetResource looks up styles and colours. Every binding resolves against the row's item,
 * except the control-measures command, which reaches the page's own BindingContext.
 */
using VelneTia.Mobile.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionsPage : ContentPage
    {
        public QuestionsPage()
        {
            InitializeComponent();

            // The template calls LoadQuestionItem for every cell it creates, so no two rows share
            // controls. This must run after InitializeComponent, because questionsList is only
            // assigned there.
            questionsList.ItemTemplate = new DataTemplate(LoadQuestionItem);
        }

        private ViewCell LoadQuestionItem()
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Row 1 is a fixed 10-unit gap, and row 3 is reserved for the notes editor. With the
            // star widths below and, say, a bound last width of 15*, column 0 gets 40/100 of the
            // row and each tile column gets 15/100.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
            var notesColumn = new ColumnDefinition();
            // This column holds the notes button and the control-measures tile. Its width comes
            // from the item's NotesControlMeasuresColumnWidth, so each row can widen or shrink it.
            notesColumn.SetBinding(ColumnDefinition.WidthProperty, "NotesControlMeasuresColumnWidth");
            grid.ColumnDefinitions.Add(notesColumn);

            var questionLabel = new Label
            {
                Style = GetResource<Style>("LabelStyle"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            // The question spans the whole top row. The image and the tiles sit in row 2, below
            // the spacer.
            Grid.SetColumnSpan(questionLabel, 6);
            questionLabel.SetBinding(Label.TextProperty, "DocumentQuestion.Question");
            grid.Children.Add(questionLabel);

            var imageLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // No column is set, so the image takes column 0, the widest star column.
            Grid.SetRow(imageLayout, 2);
            var image = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            image.SetBinding(Image.SourceProperty, "Image");
            imageLayout.Children.Add(image);
            grid.Children.Add(imageLayout);

            var yesGrid = CreateOptionGrid(1, "YesCommand", "Yes");
            var yesLabel = CreateOptionLabel();
            yesLabel.Text = "Yes";
            yesGrid.Children.Add(yesLabel);
            grid.Children.Add(yesGrid);

            var noGrid = CreateOptionGrid(2, "NoCommand", "No");
            var noLabel = CreateOptionLabel();
            noLabel.Text = "No";
            noGrid.Children.Add(noLabel);
            grid.Children.Add(noGrid);

            var naGrid = CreateOptionGrid(3, "NACommand", "NA");
            // The N/A and Notes tiles both sit in column 3. NotesOverNA and its inverse make sure
            // only one of them is visible at a time.
            naGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotesOverNA", converter: new InverseBoolConverter()));
            var naLabel = CreateOptionLabel();
            naLabel.Text = "N/A";
            naGrid.Children.Add(naLabel);
            grid.Children.Add(naGrid);

            // This tile's highlight follows ShowNotes, the same property that shows the notes
            // editor, so the highlighted tile matches the open editor.
            var notesGrid = CreateOptionGrid(3, "NotesCommand", "ShowNotes");
            notesGrid.SetBinding(VisualElement.IsVisibleProperty, "NotesOverNA");
            var notesLabel = CreateOptionLabel();
            notesLabel.Text = "Notes";
            notesLabel.FontSize = 10;
            notesGrid.Children.Add(notesLabel);
            grid.Children.Add(notesGrid);

            var notesButtonGrid = CreateOptionGrid(4, "NotesCommand", "ShowNotes");
            // The notes button and the control-measures tile share row 2, column 4. NotesAvailable
            // and ControlMeasuresAvailable decide which of them shows.
            notesButtonGrid.SetBinding(VisualElement.IsVisibleProperty, "NotesAvailable");
            var notesButtonLabel = CreateOptionLabel();
            notesButtonLabel.SetBinding(Label.TextProperty, "NotesButtonTitle");
            notesButtonLabel.FontSize = 10;
            notesButtonGrid.Children.Add(notesButtonLabel);
            grid.Children.Add(notesButtonGrid);

            var controlMeasuresGrid = new Grid
            {
                BackgroundColor = GetResource<Color>("AccentColor"),
                Padding = new Thickness(2),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(controlMeasuresGrid, 2);
            Grid.SetColumn(controlMeasuresGrid, 4);
            controlMeasuresGrid.SetBinding(VisualElement.IsVisibleProperty, "ControlMeasuresAvailable");
            var controlMeasuresTap = new TapGestureRecognizer();
            // The row's BindingContext is the question item. Binding to the page's BindingContext
            // lets this tile call a command on the page's context, and the "." parameter passes
            // the tapped row item to it.
            controlMeasuresTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowControlMeasuresCommand", source: this));
            controlMeasuresTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            controlMeasuresGrid.GestureRecognizers.Add(controlMeasuresTap);
            // Children in the same cell draw in the order they are added, so the box goes first
            // and the label lands on top of it.
            controlMeasuresGrid.Children.Add(new BoxView { BackgroundColor = GetResource<Color>("PrimaryColor") });
            var controlMeasuresLabel = CreateOptionLabel();
            controlMeasuresLabel.Text = "Ctrl Msrs";
            controlMeasuresLabel.FontSize = 10;
            controlMeasuresLabel.HorizontalTextAlignment = TextAlignment.Center;
            controlMeasuresLabel.VerticalTextAlignment = TextAlignment.Center;
            controlMeasuresGrid.Children.Add(controlMeasuresLabel);
            grid.Children.Add(controlMeasuresGrid);

            var notesEditor = new Editor
            {
                Style = GetResource<Style>("EditorStyle"),
                HeightRequest = 100
            };
            // The editor spans the full width of the last row and shows only while ShowNotes is
            // true.
            Grid.SetRow(notesEditor, 3);
            Grid.SetColumnSpan(notesEditor, 6);
            notesEditor.SetBinding(VisualElement.IsVisibleProperty, "ShowNotes");
            notesEditor.SetBinding(Editor.TextProperty, "Notes");
            grid.Children.Add(notesEditor);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Makes a tile in row 2 at the given column. A tap runs the item's command at commandPath
        /// without a parameter. Two stacked boxes are bound to selectedPath and its inverse, so
        /// PrimaryColor shows when the value is false and AccentColor when it is true. The 2-unit
        /// padding shows the grid's AccentColor around the box as a border. Callers add the label
        /// after this, so it draws above the boxes.
        /// </summary>
        private Grid CreateOptionGrid(int column, string commandPath, string selectedPath)
        {
            var optionGrid = new Grid
            {
                BackgroundColor = GetResource<Color>("AccentColor"),
                Padding = new Thickness(2),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(optionGrid, 2);
            Grid.SetColumn(optionGrid, column);

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            optionGrid.GestureRecognizers.Add(tap);

            var unselectedBox = new BoxView { BackgroundColor = GetResource<Color>("PrimaryColor") };
            unselectedBox.SetBinding(VisualElement.IsVisibleProperty, new Binding(selectedPath, converter: new InverseBoolConverter()));
            optionGrid.Children.Add(unselectedBox);

            var selectedBox = new BoxView { BackgroundColor = GetResource<Color>("AccentColor") };
            selectedBox.SetBinding(VisualElement.IsVisibleProperty, selectedPath);
            optionGrid.Children.Add(selectedBox);

            return optionGrid;
        }

        private Label CreateOptionLabel()
        {
            // Centred inside the tile's grid. Callers set the text, or bind it, and the font size
            // afterwards.
            return new Label
            {
                Style = GetResource<Style>("LabelStyle"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// Looks in the page's own resources first, then falls back to the application's. If the
        /// key is missing there too, the indexer throws. If the stored value is not a T, the cast
        /// throws. Both can happen while a cell is being built.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }

            return (T)Application.Current.Resources[key];
        }
    }
}
