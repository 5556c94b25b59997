/*
 * Shows a folder-and-file browser over a flat list of directory records, drawing one tile per
 * child folder and per file of the current folder into wrapLayout. DirectoryLocation is a stack of
 * folder ids whose last entry is the current folder. Setting Documents seeds that stack with root
 * 0 and draws the tiles. Tapping a folder tile pushes its id, and the back button pops one level.
 * Both of these redraw the tiles. Tapping a file tile passes that file to the binding context's
 * ShowPdfCommand.
 */
using Prism.Commands;
using VelneTia.Mobile.ViewModels;
using VelneTia.ViewModels;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectoryView : ContentView
    {
		public DelegateCommand BackCommand { get; }
		/// <summary>
		/// Two-way bindable list of directory records; the change callback runs on each new value
		/// and redraws the view.
		/// </summary>
		public static readonly BindableProperty DocumentsProperty = BindableProperty.Create(propertyName: nameof(Documents), returnType: typeof(List<DirectoryStructureViewModel<SitePackViewModel>>), declaringType: typeof(DirectoryView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnDataPropertyChanged);

		/// <summary>
		/// Path of folder ids from the root, with the current folder last; it stays empty until
		/// Documents is first set.
		/// </summary>
		private List<int> DirectoryLocation = new List<int>();

		public DirectoryView()
        {
            InitializeComponent();
        }

		public List<DirectoryStructureViewModel<SitePackViewModel>> Documents
		{
			set { SetValue(DocumentsProperty, value); }
			get { return (List<DirectoryStructureViewModel<SitePackViewModel>>)GetValue(DocumentsProperty); }
		}

		/// <summary>
		/// Static callback required by BindableProperty; it ignores bindables that are not a
		/// DirectoryView.
		/// </summary>
		public static void OnDataPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var control = bindable as DirectoryView;
			if (control == null)
			{
				return;
			}
			control.OnDataPropertyChanged();
		}

		private void OnDataPropertyChanged()
		{
			// A null list only shows the empty label and stops, leaving any existing tiles in
			// place.
			if (Documents == null)
			{
				this.lblNoDocuments.IsVisible = true;
				return;
			}
			// Must run before LoadDirectory, which reads DirectoryLocation.Last() and would throw
			// on an empty list. The first call seeds the path with root 0; a later one keeps the
			// path.
			if (DirectoryLocation.Any() == false)
				ChangeDirectory(false);
			LoadDirectory();
			this.lblNoDocuments.IsVisible = false;
		}

		private void LoadDirectory()
		{
			wrapLayout.Children.Clear();
			this.lblNoDocuments.IsVisible = false;
			if (Documents == null)
			{
				this.lblNoDocuments.IsVisible = true;
				return;
			}
			// Record for the current folder, or null when no record has that FolderId.
			DirectoryStructureViewModel<SitePackViewModel> folder = Documents.Where(p => p.FolderId == DirectoryLocation.Last()).FirstOrDefault();
			// Shows the empty label when the folder has no child folders and no files other than
			// "." entries; a missing record counts as zero files through the ?? 0.
			if (Documents.Where(p => p.ParentFolder == DirectoryLocation.Last()).Any() == false && (folder?.Files.Where(p => p.FileName != ".")?.Count() ?? 0) == 0)
			{
				this.lblNoDocuments.IsVisible = true;
				return;
			}
			// Child folders are added before files, so folder tiles always come first in the
			// layout.
			foreach (DirectoryStructureViewModel<SitePackViewModel> childFolder in Documents.Where(p => p.ParentFolder == DirectoryLocation.Last()))
			{
				if (childFolder.FolderName == ".")
				{
					continue;
				}
				AddFolder(childFolder);
			}
			// Every record sharing the current FolderId contributes its files, so duplicate
			// records add all of their files.
			foreach (DirectoryStructureViewModel<SitePackViewModel> currentFolder in Documents.Where(p => p.FolderId == DirectoryLocation.Last()))
			{
				foreach(SitePackViewModel file in currentFolder.Files)
				{
					if (file.FileName == ".")
					{
						continue;
					}
					AddPDF(file);
				}
			}
		}

		/// <summary>
		/// File taps do nothing here; a file is opened only through the ShowPdfCommand recognizer
		/// that AddPDF adds.
		/// </summary>
		private void ClickedTile(int id, bool folder)
		{
			if (folder)
			{
				ChangeDirectory(false, id);
			}
		}

		/// <summary>
		/// Builds a 75x75 PDF tile with a name label cut to 20 characters. For example, a
		/// 25-character name shows its first 20 characters followed by "...".
		/// </summary>
		private void AddPDF(SitePackViewModel document)
		{
			StackLayout sLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
				VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
			};
			sLayout.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => ClickedTile(document.Id, false))
			});

			Image image = new Image
			{
				Source = ImageSource.FromFile("pdf.png"),
				HeightRequest = 75,
				WidthRequest = 75
			};
			image.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => ClickedTile(document.Id, false))
			});

			Label fileNameLabel = new Label
			{
				Text = document.FileName.Length > 20 ? document.FileName.Substring(0, 20) + "..." : document.FileName,
				TextColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center,
				WidthRequest = 75,
				LineBreakMode = LineBreakMode.WordWrap
			};
			fileNameLabel.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => ClickedTile(document.Id, false))
			});

			sLayout.Children.Add(image);
			sLayout.Children.Add(fileNameLabel);

			// The binding context must be a SitePackPageViewModel; any other type throws
			// InvalidCastException here.
			SitePackPageViewModel viewModel = (SitePackPageViewModel)this.BindingContext;

			// A single recognizer instance is shared by the icon, the label and the stack, so a
			// tap on any of them opens the same document.
			TapGestureRecognizer imageTapped = new TapGestureRecognizer
			{
				Command = viewModel.ShowPdfCommand,
				CommandParameter = document
			};

			image.GestureRecognizers.Add(imageTapped);
			fileNameLabel.GestureRecognizers.Add(imageTapped);
			sLayout.GestureRecognizers.Add(imageTapped);

			wrapLayout.Children.Add(sLayout);
		}

		/// <summary>
		/// Builds a folder tile with the same layout as a file tile; a tap on any part of it enters
		/// that folder.
		/// </summary>
		private void AddFolder(DirectoryStructureViewModel<SitePackViewModel> folder)
		{
			StackLayout sLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
				VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
			};
			sLayout.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => ClickedTile(folder.FolderId, true))
			});

			Image image = new Image
			{
				Source = ImageSource.FromFile("folder_icon.png"),
				HeightRequest = 75,
				WidthRequest = 75
			};
			image.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => ClickedTile(folder.FolderId, true))
			});

			Label fileNameLabel = new Label
			{
				Text = folder.FolderName.Length > 20 ? folder.FolderName.Substring(0,20) + "...": folder.FolderName,
				TextColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center,
				WidthRequest = 75,
				LineBreakMode = LineBreakMode.WordWrap
			};
			fileNameLabel.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() => ClickedTile(folder.FolderId, true))
			});

			sLayout.Children.Add(image);
			sLayout.Children.Add(fileNameLabel);

			wrapLayout.Children.Add(sLayout);
		}

		void BackButton_Clicked(object sender, System.EventArgs e)
		{
			ChangeDirectory(true);
		}

		/// <summary>
		/// On an empty path this only seeds id (root 0 by default) and returns without redrawing.
		/// Example: [0,5,9] goes back to [0,5], then to [0]. Going back again stays at [0]. Opening
		/// folder 5 from [0] gives [0,5].
		/// </summary>
		private void ChangeDirectory(bool back, int id = 0)
		{
			if (DirectoryLocation.Any() == false)
			{
				DirectoryLocation.Add(id);
				return;
			}
			int currentDir = DirectoryLocation.Last();
			if (back)
			{
				if(currentDir != 0)
				{
					DirectoryLocation.RemoveAt(DirectoryLocation.Count - 1);
				}
			}
			else
			{
				DirectoryLocation.Add(id);
			}
			currentDir = DirectoryLocation.Last();
			// The back button is visible only away from the root folder.
			btnBack.IsVisible = currentDir != 0;
			LoadDirectory();
		}
	}
}
