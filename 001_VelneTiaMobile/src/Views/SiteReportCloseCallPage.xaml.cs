/*
 * Builds a close-call report form in code and binds each control by property name to whatever
 * BindingContext the page is given. The editable inputs lock while "Published" is true: text
 * fields through IsReadOnly, the picker, photo area, lighting options and Save button through an
 * inverted boolean binding. Helper methods build the repeated pieces, and every style, color and
 * icon comes from GetResource, which throws if a key is in neither page nor application resources.
 */
using System.Collections.Generic;
using VelneTia.Mobile.Controls;
using VelneTia.Mobile.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SiteReportCloseCallPage : ContentPage
	{
		public SiteReportCloseCallPage ()
		{
			// Builds the layout in code (below); there is no markup for this page.
			InitializeComponent ();
		}

		/// <summary>
		/// Children are added in display order, so reordering Add calls reorders the form; the last
		/// ActivityIndicator shares the root grid's single cell with mainLayout and therefore draws
		/// over it.
		/// </summary>
		private void InitializeComponent()
		{
			Style = GetResource<Style>("PageStyle");

			var exceptionLayout = new StackLayout
			{
				Style = GetResource<Style>("ExceptionStackLayoutStyle"),
				VerticalOptions = LayoutOptions.Start
			};
			exceptionLayout.Children.Add(new Label { Style = GetResource<Style>("ExceptionLabelStyle") });

			var locationEntry = new Entry
			{
				Style = GetResource<Style>("EntryStyle"),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			locationEntry.SetBinding(Entry.TextProperty, "Location");
			locationEntry.SetBinding(InputView.IsReadOnlyProperty, "Published");

			var eventTypePicker = new Picker
			{
				Style = GetResource<Style>("PickerStyle"),
				ItemDisplayBinding = new Binding("EventType"),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			eventTypePicker.SetBinding(Picker.ItemsSourceProperty, "EventTypes");
			eventTypePicker.SetBinding(IsEnabledProperty, new Binding("Published", converter: new InverseBoolConverter()));
			eventTypePicker.SetBinding(Picker.SelectedItemProperty, "SelectedEventType");

			var photoSection = CreateSectionLayout();
			photoSection.SetBinding(IsEnabledProperty, new Binding("Published", converter: new InverseBoolConverter()));
			var photoTap = new TapGestureRecognizer();
			photoTap.SetBinding(TapGestureRecognizer.CommandProperty, "PhotosCommand");
			photoSection.GestureRecognizers.Add(photoTap);
			photoSection.Children.Add(CreateFieldLabel("Insert photo"));
			var cameraIcon = new SvgImage();
			cameraIcon.SetBinding(SvgImage.ForegroundProperty, "CameraIconColor");
			cameraIcon.PathData = GetResource<string>("CameraIcon");
			photoSection.Children.Add(cameraIcon);
			var photoImage = new Image();
			photoImage.SetBinding(Image.SourceProperty, "PhotoTakenSource");
			photoSection.Children.Add(photoImage);
			photoSection.Children.Add(new ActivityIndicator
			{
				Style = GetResource<Style>("ActivityIndicatorStyle"),
				Color = Color.Black
			});

			var lightingOptions = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = GetResource<Color>("PrimaryColor")
			};
			lightingOptions.Children.Add(CreateLightingOption("Daylight", "LightingConditionDaylight"));
			lightingOptions.Children.Add(CreateLightingOption("Night", "LightingConditionNight"));
			lightingOptions.Children.Add(CreateLightingOption("Artificial", "LightingConditionArtificial"));

			var lightingSection = CreateSectionLayout();
			lightingSection.SetBinding(IsEnabledProperty, new Binding("Published", converter: new InverseBoolConverter()));
			lightingSection.Children.Add(CreateFieldLabel("Lighting conditions *"));
			lightingSection.Children.Add(lightingOptions);

			var formLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = GetResource<Color>("PrimaryColor")
			};
			formLayout.Children.Add(CreateFieldSection("Location *", locationEntry));
			formLayout.Children.Add(CreateFieldSection("Event type *", eventTypePicker));
			formLayout.Children.Add(photoSection);
			formLayout.Children.Add(CreateFieldSection("Description of events *", CreateEditor("DescriptionOfEvents")));
			formLayout.Children.Add(lightingSection);
			formLayout.Children.Add(CreateFieldSection("Possible consequences *", CreateEditor("PossibleConsequences")));
			formLayout.Children.Add(CreateFieldSection("Immediate action *", CreateEditor("ImmediateAction")));
			formLayout.Children.Add(CreateFieldSection("Suggestions to prevent reoccurance *", CreateEditor("PreventReoccuranceSuggestions")));

			var scrollView = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = GetResource<Color>("PrimaryColor"),
				Content = formLayout
			};

			var cancelButton = new Button
			{
				Style = GetResource<Style>("ButtonStyle"),
				Text = "     Cancel     "
			};
			cancelButton.SetBinding(Button.CommandProperty, "BackCommand");

			var saveButton = new Button
			{
				Style = GetResource<Style>("ButtonStyle"),
				Text = "     Save     "
			};
			saveButton.SetBinding(Button.CommandProperty, "SaveCommand");
			saveButton.SetBinding(IsEnabledProperty, new Binding("Published", converter: new InverseBoolConverter()));

			var buttonLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				BackgroundColor = GetResource<Color>("PrimaryColor")
			};
			buttonLayout.Children.Add(cancelButton);
			buttonLayout.Children.Add(saveButton);

			var contentLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = GetResource<Color>("PrimaryColor"),
				Padding = new Thickness(20)
			};
			contentLayout.Children.Add(scrollView);
			contentLayout.Children.Add(buttonLayout);

			var mainLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = GetResource<Color>("PrimaryColor")
			};
			mainLayout.Children.Add(exceptionLayout);
			mainLayout.Children.Add(contentLayout);

			var rootGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = GetResource<Color>("PrimaryColor")
			};
			rootGrid.Children.Add(mainLayout);
			rootGrid.Children.Add(new ActivityIndicator { Style = GetResource<Style>("ActivityIndicatorStyle") });

			Content = rootGrid;
		}

		private StackLayout CreateSectionLayout()
		{
			return new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = GetResource<Color>("PrimaryColor"),
				Padding = new Thickness(0, 0, 0, 10)
			};
		}

		private Label CreateFieldLabel(string text)
		{
			return new Label
			{
				Text = text,
				Style = GetResource<Style>("LabelStyle"),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			};
		}

		/// <summary>
		/// Stacks the caption above the field inside a section whose bottom padding of 10 spaces
		/// consecutive fields apart.
		/// </summary>
		private StackLayout CreateFieldSection(string labelText, View field)
		{
			var section = CreateSectionLayout();
			section.Children.Add(CreateFieldLabel(labelText));
			section.Children.Add(field);
			return section;
		}

		private Editor CreateEditor(string textPath)
		{
			var editor = new Editor
			{
				Style = GetResource<Style>("EditorStyle"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 100
			};
			editor.SetBinding(Editor.TextProperty, textPath);
			editor.SetBinding(InputView.IsReadOnlyProperty, "Published");
			return editor;
		}

		/// <summary>
		/// Tapping the box sends the condition text as CommandParameter to
		/// LightingConditionCommand, while the tick's visibility follows the separate bool path, so
		/// the view model alone decides which ticks show.
		/// </summary>
		private StackLayout CreateLightingOption(string condition, string selectedPath)
		{
			var option = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = GetResource<Color>("PrimaryColor")
			};
			option.Children.Add(new Label
			{
				Text = condition,
				Style = GetResource<Style>("LabelStyle"),
				HorizontalOptions = LayoutOptions.CenterAndExpand
			});

			var checkBox = new Grid { Padding = new Thickness(5) };
			var tap = new TapGestureRecognizer { CommandParameter = condition };
			tap.SetBinding(TapGestureRecognizer.CommandProperty, "LightingConditionCommand");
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
				Foreground = GetResource<Color>("AccentColor"),
				HeightRequest = 20,
				WidthRequest = 20,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			tick.SetBinding(IsVisibleProperty, selectedPath);
			tick.PathData = GetResource<string>("Tick");
			checkBox.Children.Add(tick);

			option.Children.Add(checkBox);
			return option;
		}

		/// <summary>
		/// Page resources win over application resources for the same key; a value of the wrong
		/// type fails at the cast rather than reaching the caller.
		/// </summary>
		private T GetResource<T>(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (T)value;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return (T)value;
			throw new KeyNotFoundException($"StaticResource not found for key {key}");
		}
	}
}
