/*
 * Builds the site form page and connects it to its view model. The constructor loads the markup,
 * then BuildContent builds the whole view tree in code around the markup's question row template.
 * That tree binds by property path to the page's BindingContext, which OnAppearing casts to
 * SiteFormInstancePageViewModel. The answer list, a photo viewer overlay and a signature panel
 * share one grid cell, with Save, Sync and Submit buttons below and a busy indicator above
 * everything. On appearing, the view model receives delegates that reach the signature pad and the
 * list. Photo rows use a template built in code whose taps go to page-level commands.
 */
namespace VelneTia.Mobile.Views
{
    using System.Linq;
    using System.Threading.Tasks;
    using SignaturePad.Forms;
    using VelneTia.Mobile.Controls;
    using VelneTia.Mobile.Helpers;
    using VelneTia.Mobile.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// The siteform page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteFormInstancePage : ContentPage
    {
        /// <summary>
        /// Kept as fields because the view model delegates set in OnAppearing and
        /// GetSignatureStream reach these controls after BuildContent has created them.
        /// </summary>
        private ListViewClickable QuestionsList;
        private SignaturePadView SignatureView;

        /// <summary>
        /// The markup gives the page and the question row template (QuestionTemplate); the rest is
        /// built in code by BuildContent.
        /// </summary>
        public SiteFormInstancePage()
        {
            // Must run before BuildContent, which reads the markup's QuestionTemplate from the
            // page resources; BuildContent then replaces the page Content with its own tree.
            InitializeComponent();
            BuildContent();
        }

        /// <summary>
        /// Occurs immediately before a page becomes visible.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var viewModel = (SiteFormInstancePageViewModel)this.BindingContext;

            // With no view model bound yet, no delegates are wired, and the view model cannot
            // clear, read or scroll the page until a later appearance.
            if (viewModel == null)
            {
                return;
            }

            // The view model has no direct reference to the controls, so it reaches them through
            // these delegates; they are set again on every appearance.
            viewModel.ClearSignature = () => { this.SignatureView.Clear(); };
            viewModel.SignatureFromStream = this.GetSignatureStream;
            viewModel.ScrollToItem = item => { this.QuestionsList.ScrollTo(item, ScrollToPosition.MakeVisible, false); };
        }

        /// <summary>
        /// Occurs when the page is no longer visible.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var viewModel = (SiteFormInstancePageViewModel)this.BindingContext;

            if (viewModel == null)
            {
                return;
            }

            // Clearing these on disappearing means the view model no longer reaches the signature
            // pad while the page is hidden.
            viewModel.ClearSignature = null;
            viewModel.SignatureFromStream = null;
        }

        /// <summary>
        /// Get a stream of a signature
        /// </summary>
        /// <returns>The stream.</returns>
        private async Task<byte[]> GetSignatureStream()
        {
            // An empty pad, with no stroke points, yields null rather than an image of a blank
            // pad.
            if (this.SignatureView != null && this.SignatureView.Points != null && this.SignatureView.Points.Count() > 0)
            {
                // get the stream from the signature and convert it to a bytearray
                using (var stream = await this.SignatureView.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, true, true))
                {
                    // The stream is read fully into bytes inside the using block, before it is
                    // disposed.
                    return await VelneTia.Mobile.Helpers.ImageConverter.ReadFully(stream);
                }
            }
            else
            {
                // Returns a completed null result, so callers must treat null as "no signature
                // drawn".
                return await Task.Run<byte[]>(() => { return (byte[])null; });
            }
        }

        /// <summary>
        /// Looks only in the application resources, unlike FindStaticResource, which checks the
        /// page first; a missing key makes the indexer throw instead of returning a default.
        /// </summary>
        private static T GetResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds the view tree around the markup's row template in code, so every binding path
        /// below must match the bound view model.
        /// </summary>
        private void BuildContent()
        {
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

            // With RecycleElement, row views are reused for other items, so everything in a row
            // must come from bindings and not from state set once when the row is created.
            QuestionsList = new ListViewClickable(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = GetResource<Color>("PrimaryColor"),
                IsPullToRefreshEnabled = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };
            // Each row's BindingContext becomes one item of SiteFormAnswerViewModels, so the row
            // template binds against those items, not the page view model.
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
            // Routes SiteFormInstance.Complete through InverseBoolConverter, so whether the
            // location can be edited follows the instance's Complete flag.
            locationEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.SiteFormInstance.Complete", converter: new InverseBoolConverter(), source: siteFormInstancePage));
            locationLayout.Children.Add(locationEntry);
            locationLayout.Children.Add(new BoxView
            {
                HeightRequest = 1d,
                BackgroundColor = GetResource<Color>("AccentColor")
            });
            headerGrid.Children.Add(locationLayout);
            // As the list header, the location field scrolls together with the questions.
            QuestionsList.Header = headerGrid;

            // Stored in the page resources before the list gets its row template, so the photo
            // template is present under this key before any row is created.
            Resources["PhotoItemTemplate"] = CreatePhotoItemTemplate();
            // The cast fails if the markup does not define QuestionTemplate in the page resources.
            QuestionsList.ItemTemplate = (DataTemplate)Resources["QuestionTemplate"];

            questionsLayout.Children.Add(QuestionsList);
            contentGrid.Children.Add(questionsLayout);

            // The overlay has no row or column set, so it fills the same grid cell as the question
            // list, and because it is added later it is drawn over the list while ShowPhoto is
            // true.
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
            // Tapping the close icon runs the view model's HidePhotoCommand, which is expected to
            // turn ShowPhoto off.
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
            // Added to contentGrid after the photo overlay, so while ShowSignature is true this
            // panel covers both the list and the photo viewer.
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
            // The Sign button only invokes SaveSignatureCommand; the view model reads the drawing
            // through the SignatureFromStream delegate set in OnAppearing.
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
            // Save and Submit share this binding, so both are hidden once the instance is
            // complete; Sync depends only on Pending, independent of Complete.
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

            // Added after mainLayout in the same root grid cell, so the indicator is drawn over
            // all other content.
            rootGrid.Children.Add(new ActivityIndicator { Style = GetResource<Style>("ActivityIndicatorStyle") });

            Content = rootGrid;
        }

        private DataTemplate CreatePhotoItemTemplate()
        {
            // The factory runs once for each row view the list creates, so every row gets its own
            // controls and gesture recognizers.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var deleteIcon = new SvgImage
                {
                    HeightRequest = 20d,
                    WidthRequest = 20d,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                deleteIcon.SetValue(SvgImage.ForegroundProperty, Color.Red);
                // The row's BindingContext is a photo item, so page-level values are reached with
                // the page as the source and a path that starts at its BindingContext.
                deleteIcon.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("BindingContext.SiteFormInstance.Complete", converter: new InverseBoolConverter(), source: this));
                // If "Close" is found in neither resource dictionary, this yields null and the
                // icon gets no path data instead of throwing.
                deleteIcon.PathData = (string)FindStaticResource("Close");

                var deleteTap = new TapGestureRecognizer();
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DeletePhotoCommand", source: this));
                // The "." path passes the row's own photo item as the parameter, so
                // DeletePhotoCommand knows which photo to delete.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                deleteIcon.GestureRecognizers.Add(deleteTap);
                grid.Children.Add(deleteIcon);

                var photo = new Image
                {
                    HeightRequest = 100d
                };
                // Row 0 holds the delete icon and row 1 the photo below it; both rows size to
                // their content.
                Grid.SetRow(photo, 1);
                photo.SetBinding(Image.SourceProperty, new Binding("ImageSource"));

                var photoTap = new TapGestureRecognizer();
                photoTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.PhotoPressedCommand", source: this));
                // As with delete, the tapped photo item goes to PhotoPressedCommand on the page
                // view model.
                photoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                photo.GestureRecognizers.Add(photoTap);
                grid.Children.Add(photo);

                return grid;
            });
        }

        /// <summary>
        /// Checks the page resources first and then the application resources, returning null when
        /// neither holds the key; for example, "Close" missing on the page but defined in the app
        /// is found in the second lookup.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
