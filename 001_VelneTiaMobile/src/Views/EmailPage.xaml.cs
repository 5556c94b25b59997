using VelneTia.Mobile.Controls;
using VelneTia.Mobile.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEmailPage : ContentPage
    {
        /// <summary>
        /// Casts the app-level resource to T; a missing key or wrong type throws when the page is
        /// built.
        /// </summary>
        private static T AppResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds the page in code; the four templates must be registered before the selector and
        /// list use them.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("addEmailPage", this);
            if (StyleId == null)
            {
                StyleId = "addEmailPage";
            }
            addEmailPage = this;

            var resources = new ResourceDictionary();
            Resources = resources;

            var distributionListLoader = new f { root = this };
            var distributionListTemplate = new DataTemplate(distributionListLoader.LoadDataTemplate);
            distributionListLoader.parentValues = new object[] { distributionListTemplate, resources, this };
            resources.Add("distributionListTemplate", distributionListTemplate);

            var emailLoader = new g { root = this };
            var emailTemplate = new DataTemplate(emailLoader.LoadDataTemplate);
            emailLoader.parentValues = new object[] { emailTemplate, resources, this };
            resources.Add("emailTemplate", emailTemplate);

            var projectLoader = new h { root = this };
            var projectTemplate = new DataTemplate(projectLoader.LoadDataTemplate);
            projectLoader.parentValues = new object[] { projectTemplate, resources, this };
            resources.Add("projectTemplate", projectTemplate);

            var newEmailLoader = new i { root = this };
            var newEmailTemplate = new DataTemplate(newEmailLoader.LoadDataTemplate);
            newEmailLoader.parentValues = new object[] { newEmailTemplate, resources, this };
            resources.Add("newEmailTemplate", newEmailTemplate);

            var templateSelector = new EmailDistributionDataTemplateSelector
            {
                DistributionListTemplate = distributionListTemplate,
                EmailTemplate = emailTemplate,
                ProjectTemplate = projectTemplate,
                NewEmailTemplate = newEmailTemplate
            };
            resources.Add("emailDistributionDataTemplateSelector", templateSelector);

            Style = AppResource<Style>("PageStyle");
            Padding = new Thickness(0, 20, 0, 0);

            var mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10)
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition());
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var searchLayout = new StackLayout();
            searchLayout.SetBinding(VisualElement.OpacityProperty, "BackgroundOpacity");
            searchLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            searchLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            var searchEntry = new Entry
            {
                Placeholder = "Search",
                Style = AppResource<Style>("EntryStyle")
            };
            searchEntry.SetBinding(Entry.TextProperty, "Search");
            searchLayout.Children.Add(searchEntry);
            mainGrid.Children.Add(searchLayout);

            var emailList = new ListViewClickable();
            emailList.SetBinding(VisualElement.OpacityProperty, "BackgroundOpacity");
            Grid.SetRow(emailList, 1);
            emailList.SetBinding(ListView.ItemsSourceProperty, "EmailDistributionTypes");
            emailList.BackgroundColor = AppResource<Color>("PrimaryColor");
            emailList.SeparatorVisibility = SeparatorVisibility.None;
            emailList.SetBinding(ListViewClickable.ItemClickCommandProperty, "EmailSelectedCommand");
            emailList.HasUnevenRows = true;
            emailList.ItemTemplate = templateSelector;
            mainGrid.Children.Add(emailList);

            var buttonLayout = new StackLayout();
            Grid.SetRow(buttonLayout, 2);
            buttonLayout.VerticalOptions = LayoutOptions.End;
            buttonLayout.HorizontalOptions = LayoutOptions.End;
            buttonLayout.Orientation = StackOrientation.Horizontal;
            var backButton = new Button
            {
                Style = AppResource<Style>("ButtonStyle"),
                Text = "   Back   "
            };
            backButton.SetBinding(Button.CommandProperty, "BackCommand");
            buttonLayout.Children.Add(backButton);
            var addButton = new Button();
            addButton.SetBinding(VisualElement.IsEnabledProperty, "HasItemsSelected");
            addButton.Style = AppResource<Style>("ButtonStyle");
            addButton.Text = "   Add   ";
            addButton.SetBinding(Button.CommandProperty, "AddEmailsCommand");
            buttonLayout.Children.Add(addButton);
            mainGrid.Children.Add(buttonLayout);

            var createEmailGrid = new Grid();
            Grid.SetRowSpan(createEmailGrid, 2);
            createEmailGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowCreateEmail");
            createEmailGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Star) });
            createEmailGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });
            createEmailGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Star) });
            createEmailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            createEmailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(98, GridUnitType.Star) });
            createEmailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var createEmailBorder = new StackLayout();
            Grid.SetRow(createEmailBorder, 1);
            Grid.SetColumn(createEmailBorder, 1);
            createEmailBorder.BackgroundColor = AppResource<Color>("AccentColor");
            createEmailBorder.Padding = new Thickness(2);

            var createEmailLayout = new StackLayout
            {
                BackgroundColor = AppResource<Color>("PrimaryColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var nameLayout = new StackLayout { Padding = new Thickness(10) };
            var nameEntry = new Entry
            {
                Placeholder = "Name",
                Style = AppResource<Style>("EntryStyle")
            };
            nameEntry.SetBinding(Entry.TextProperty, "NewName");
            nameLayout.Children.Add(nameEntry);
            createEmailLayout.Children.Add(nameLayout);

            var emailLayout = new StackLayout { Padding = new Thickness(10) };
            var emailEntry = new Entry
            {
                Placeholder = "Email",
                Style = AppResource<Style>("EntryStyle")
            };
            emailEntry.SetBinding(Entry.TextProperty, "NewEmail");
            emailLayout.Children.Add(emailEntry);
            createEmailLayout.Children.Add(emailLayout);

            var invalidEmailLayout = new StackLayout { Padding = new Thickness(10) };
            var invalidEmailLabel = new Label();
            invalidEmailLabel.SetBinding(VisualElement.IsVisibleProperty, "InvalidEmail");
            invalidEmailLabel.SetBinding(Label.TextProperty, "InvalidEmailMessage");
            invalidEmailLabel.Style = AppResource<Style>("LabelStyle");
            invalidEmailLabel.TextColor = Color.Red;
            invalidEmailLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            invalidEmailLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            invalidEmailLayout.Children.Add(invalidEmailLabel);
            createEmailLayout.Children.Add(invalidEmailLayout);

            var createButtonLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(10),
                Orientation = StackOrientation.Horizontal
            };
            var cancelButton = new Button
            {
                Style = AppResource<Style>("ButtonStyle"),
                Text = "   Back   "
            };
            cancelButton.SetBinding(Button.CommandProperty, "CancelNewEmailCommand");
            createButtonLayout.Children.Add(cancelButton);
            var createButton = new Button
            {
                Style = AppResource<Style>("ButtonStyle"),
                Text = "   Create   "
            };
            createButton.SetBinding(Button.CommandProperty, "CreateNewEmailCommand");
            createButton.CommandParameter = "Project";
            createButtonLayout.Children.Add(createButton);
            createEmailLayout.Children.Add(createButtonLayout);

            createEmailBorder.Children.Add(createEmailLayout);
            createEmailGrid.Children.Add(createEmailBorder);
            mainGrid.Children.Add(createEmailGrid);

            var activityIndicator = new ActivityIndicator
            {
                Style = AppResource<Style>("ActivityIndicatorStyle")
            };
            Grid.SetRowSpan(activityIndicator, 3);
            mainGrid.Children.Add(activityIndicator);

            Content = mainGrid;
        }
    }
}
