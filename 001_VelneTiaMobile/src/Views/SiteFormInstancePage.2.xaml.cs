using Prism.Navigation;
using SignaturePad.Forms;
using VelneTia.Mobile.Controls;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Services;
using VelneTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteFormInstancePage : ContentPage
    {
        /// <summary>
        /// Builds the whole view tree in code rather than from markup, so every binding path below
        /// must match the bound view model.
        /// </summary>
        public SiteFormInstancePage()
        {
            InitializeComponent();
        }

        private static T GetResource<T>(string key)
        {
            // Throws if the key is missing from the application resources or holds another type.
            return (T)Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            siteFormInstancePage = this;
            Style = GetResource<Style>("PageStyle");

            var rootGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var mainLayout = new StackLayout
            {
                BackgroundColor = GetResource<Color>("PrimaryColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var exceptionLayout = new StackLayout
            {
                Style = GetResource<Style>("ExceptionStackLayoutStyle"),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumnSpan(exceptionLayout, 3);
            exceptionLayout.Children.Add(new Label { Style = GetResource<Style>("ExceptionLabelStyle") });
            mainLayout.Children.Add(exceptionLayout);

            var contentGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var questionsLayout = new StackLayout
            {
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            QuestionsList = new ListViewClickable(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = GetResource<Color>("PrimaryColor"),
                IsPullToRefreshEnabled = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };
            QuestionsList.SetBinding(ListView.ItemsSourceProperty, "SiteFormAnswerViewModels");

            var headerGrid = new Grid { Padding = new Thickness(10) };
            var locationLayout = new StackLayout { Padding = new Thickness(0, 0, 0, 10) };
            locationLayout.Children.Add(new Label
            {
                Text = "Location",
                Style = GetResource<Style>("LabelStyle"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            var locationEntry = new Entry
            {
                Style = GetResource<Style>("EntryStyle"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MaxLength = 30
            };
            locationEntry.SetBinding(Entry.TextProperty, "Location");
            locationEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.SiteFormInstance.Complete", converter: new InverseBoolConverter(), source: siteFormInstancePage));
            locationLayout.Children.Add(locationEntry);
            locationLayout.Children.Add(new BoxView
            {
                HeightRequest = 1d,
                BackgroundColor = GetResource<Color>("AccentColor")
            });
            headerGrid.Children.Add(locationLayout);
            QuestionsList.Header = headerGrid;

            var questionTemplateLoader = new QuestionTemplateLoader { root = this };
            QuestionsList.ItemTemplate = new DataTemplate(questionTemplateLoader.LoadDataTemplate);

            questionsLayout.Children.Add(QuestionsList);
            contentGrid.Children.Add(questionsLayout);

            var photoOverlay = new Grid();
            photoOverlay.SetBinding(VisualElement.IsVisibleProperty, "ShowPhoto");
            photoOverlay.Children.Add(new ContentView
            {
                BackgroundColor = Color.Black,
                Opacity = 0.2,
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            var photoGrid = new Grid
            {
                Padding = new Thickness(20),
                BackgroundColor = Color.Black
            };
            var photoImage = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            photoImage.SetBinding(Image.SourceProperty, "ShowPhotoSource");
            photoGrid.Children.Add(photoImage);
            var closeLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(10, 20, 10, 10)
            };
            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, "HidePhotoCommand");
            closeLayout.GestureRecognizers.Add(closeTap);
            closeLayout.Children.Add(new SvgImage
            {
                Foreground = GetResource<Color>("AccentColor"),
                HeightRequest = 25d,
                WidthRequest = 25d,
                PathData = GetResource<string>("Close")
            });
            photoGrid.Children.Add(closeLayout);
            photoOverlay.Children.Add(photoGrid);
            contentGrid.Children.Add(photoOverlay);

            var signatureLayout = new StackLayout { BackgroundColor = Color.Black };
            signatureLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowSignature");
            signatureLayout.Children.Add(new Label
            {
                Style = GetResource<Style>("LabelStyle"),
                Text = "Signature"
            });
            SignatureView = new SignaturePadView
            {
                StrokeWidth = 3f,
                StrokeColor = Color.Black,
                CaptionTextColor = Color.White,
                ClearTextColor = GetResource<Color>("AccentColor"),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            signatureLayout.Children.Add(SignatureView);
            var signButton = new Button
            {
                Style = GetResource<Style>("ButtonStyle"),
                Text = "Sign"
            };
            signButton.SetBinding(Button.CommandProperty, "SaveSignatureCommand");
            signatureLayout.Children.Add(signButton);
            contentGrid.Children.Add(signatureLayout);

            mainLayout.Children.Add(contentGrid);

            var buttonsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10)
            };

            var saveButton = new Button
            {
                Style = GetResource<Style>("ButtonStyle"),
                Text = "     Save     "
            };
            saveButton.SetBinding(Button.CommandProperty, "SaveCommand");
            saveButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("SiteFormInstance.Complete", converter: new InverseBoolConverter()));
            buttonsLayout.Children.Add(saveButton);

            var syncButton = new Button
            {
                Style = GetResource<Style>("ButtonStyle"),
                Text = "     Sync     "
            };
            syncButton.SetBinding(Button.CommandProperty, "SyncCommand");
            syncButton.SetBinding(VisualElement.IsVisibleProperty, "SiteFormInstance.Pending");
            buttonsLayout.Children.Add(syncButton);

            var submitButton = new Button
            {
                Style = GetResource<Style>("ButtonStyle"),
                Text = "     Submit     "
            };
            submitButton.SetBinding(Button.CommandProperty, "SubmitCommand");
            submitButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("SiteFormInstance.Complete", converter: new InverseBoolConverter()));
            buttonsLayout.Children.Add(submitButton);

            mainLayout.Children.Add(buttonsLayout);
            rootGrid.Children.Add(mainLayout);

            rootGrid.Children.Add(new ActivityIndicator { Style = GetResource<Style>("ActivityIndicatorStyle") });

            Content = rootGrid;
        }
    }
}
