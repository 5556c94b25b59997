/*
 * Edits one note of a site report, holding its title, text and up to five photos taken with the
 * camera or picked from the gallery through Plugin.Media. OnNavigatedTo needs a "SiteReport"
 * parameter and may also receive a "Note". It sets Published from report.Complete before LoadNote
 * runs, and both the read-only title and Back's discard prompt depend on that value. Photos are
 * kept in memory as PhotoPath items with their image bytes, and UpdatePhotoText refreshes the
 * count label after each load, add and delete. Save checks that the title and the notes are filled
 * in, then stores the note under the report's LocalId with its photos and goes back. Nothing is
 * written to storage until Save runs.
 */
using System;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System.Linq;
using VelneTia.Mobile.Services;
using Prism.Services;
using VelneTia.Mobile.Models;
using System.IO;
using System.Collections.ObjectModel;

namespace VelneTia.Mobile.ViewModels
{
    public class SiteReportNotePageViewModel : ViewModelBase
    {
        /// <summary>
        /// The report that owns the note. It is set on the first arrival and supplies ReportId in
        /// Save.
        /// </summary>
        private SiteReport _siteReport;
        private bool _published;
        /// <summary>
        /// Set to 0 for a new note and to the stored note's LocalId otherwise. Save passes it to
        /// SaveSiteReportNote.
        /// </summary>
        private int _localId;
        /// <summary>
        /// Kept from the loaded note so that saving sends the same Reference back. It stays null
        /// for a new note.
        /// </summary>
        private string _reference;
        private string _noteTitle;
        private string _notes;
        private string _photoText;
        private ObservableCollection<PhotoPath> _photosTaken;

        private ISiteReportService _siteReportService { get; }
        private IPageDialogService _pageDialogService { get; }

        public bool Published
        {
            get { return _published; }
            set { SetProperty(ref _published, value); }
        }
        public string NoteTitle
        {
            get { return _noteTitle; }
            set { SetProperty(ref _noteTitle, value); }
        }
        public string Notes
        {
            get { return _notes; }
            set { SetProperty(ref _notes, value); }
        }
        public string PhotoText
        {
            get { return _photoText; }
            set { SetProperty(ref _photoText, value); }
        }
        public ObservableCollection<PhotoPath> PhotosTaken
        {
            get { return _photosTaken; }
            set { SetProperty(ref _photosTaken, value); }
        }

        public DelegateCommand AddPhotoCommand { get; }
        public DelegateCommand<object> DeletePhotoCommand { get; }
        public DelegateCommand<object> PhotoSelectedCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand SaveCommand { get; }

        public SiteReportNotePageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService pageDialogService, ISiteReportService siteReportService) 
            : base(navigationService, eventAggregator)
        {
            _siteReportService = siteReportService;
            _pageDialogService = pageDialogService;

            // Starting with an empty collection lets AddPhoto's count check and UpdatePhotoText
            // work before any note is loaded. LoadNote may replace the collection later.
            PhotosTaken = new ObservableCollection<PhotoPath>();

            AddPhotoCommand = new DelegateCommand(AddPhoto, CanExecute);
            DeletePhotoCommand = new DelegateCommand<object>(DeletePhoto);
            PhotoSelectedCommand = new DelegateCommand<object>(PhotoSelected);
            SaveCommand = new DelegateCommand(Save, CanExecute);
            BackCommand = new DelegateCommand(Back, CanExecute);
        }

        private async void AddPhoto()
        {
            // The limit of five matches the "/5" in PhotoText. Once five photos are held, the
            // command does nothing and shows no message.
            if (PhotosTaken.Count >= 5)
            {
                return;
            }

            IsBusy = true;

            // The action sheet returns the text of the chosen button. "Back", or closing the
            // sheet, matches neither case, so no photo is added, but the label is still refreshed.
            string action = await _pageDialogService.DisplayActionSheetAsync("Photo", "Back", "", "Take photo", "Pick from gallery");

            switch (action)
            {
                case "Take photo":
                    await TakePhoto();
                    break;
                case "Pick from gallery":
                    await PickPhoto();
                    break;
            }

            UpdatePhotoText();
            IsBusy = false;
        }

        /// <summary>
        /// The photo is removed only from the in-memory collection. The stored note changes only if
        /// Save is run afterwards.
        /// </summary>
        private async void DeletePhoto(object item)
        {
            var photo = item as PhotoPath;

            if (photo == null || CanExecute() == false)
            {
                return;
            }

            if (await _pageDialogService.DisplayAlertAsync("Delete", "Are you sure you wish to delete this photo?", "Yes", "No") == false)
            {
                return;
            }

            IsBusy = true;

            PhotosTaken.Remove(photo);
            UpdatePhotoText();

            IsBusy = false;
        }

        private async void PhotoSelected(object item)
        {
            var photo = item as PhotoPath;

            if (photo == null || CanExecute() == false)
            {
                return;
            }

            IsBusy = true;

            var parameters = new NavigationParameters
            {
                {"PhotoSource", photo}
            };

            // The two true arguments ask Prism to open "PhotoView" modally and with animation.
            await _navigationService.NavigateAsync("PhotoView", parameters, true, true);

            IsBusy = false;
        }

        private async System.Threading.Tasks.Task TakePhoto()
        {
            try
            {
                // The camera captures a small photo at quality 80 and also saves it to the device
                // album.
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    CompressionQuality = 80,
                    SaveToAlbum = true
                });

                // The bytes are copied from the stream that Plugin.Media returns with the image
                // rotation applied, so the stored image is upright. Copying into memory keeps the
                // bytes after the stream is disposed.
                byte[] bytes = new byte[0];
                using (var memoryStream = new MemoryStream())
                {
                    using (var rotated = file.GetStreamWithImageRotatedForExternalStorage()) rotated.CopyTo(memoryStream);
                    bytes = memoryStream.ToArray();
                }

                PhotosTaken.Add(new PhotoPath()
                {
                    AlbumPath = file.AlbumPath,
                    Path = file.Path,
                    Bytes = bytes
                });
            }
            catch
            {

            }
        }

        /// <summary>
        /// Works the same way as TakePhoto but picks from the gallery and does not save to the
        /// album. Any exception inside the block ends the attempt with no photo added.
        /// </summary>
        private async System.Threading.Tasks.Task PickPhoto()
        {
            try
            {
                var file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions()
                {
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    CompressionQuality = 80
                });

                byte[] bytes = new byte[0];
                using (var memoryStream = new MemoryStream())
                {
                    using (var rotated = file.GetStreamWithImageRotatedForExternalStorage()) rotated.CopyTo(memoryStream);
                    bytes = memoryStream.ToArray();
                }

                PhotosTaken.Add(new PhotoPath()
                {
                    AlbumPath = file.AlbumPath,
                    Path = file.Path,
                    Bytes = bytes
                });
            }
            catch
            {

            }
        }

        private async void Save()
        {
            // IsBusy stays true while the validation alerts are shown. If validation fails, the
            // page stays open with the edits kept.
            IsBusy = true;

            if (await Valid())
            {
                await _siteReportService.SaveSiteReportNote(new SiteReportNote
                {
                    LocalId = _localId,
                    Title = NoteTitle,
                    Notes = Notes,
                    ReportId = _siteReport.LocalId,
                    Reference = _reference,
                    Photos = PhotosTaken != null && PhotosTaken.Any() ? PhotosTaken.Select(p => new SiteReportNotePhoto
                    {
                        AlbumPath = p.AlbumPath,
                        Path = p.Path,
                        ImageBytes = p.Bytes
                    }).ToList() : null
                });

                // The page goes back only after the save has finished.
                await _navigationService.GoBackAsync();
            }

            IsBusy = false;
        }

        /// <summary>
        /// The checks run in order and stop at the first failure. For example, if both fields are
        /// blank, only the "Note Title" alert appears.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> Valid()
        {
            string message = "The following information is required.";

            if (string.IsNullOrWhiteSpace(NoteTitle))
            {
                await _pageDialogService.DisplayAlertAsync(message, "Note Title", "OK");
                return false;
            }

            if (string.IsNullOrWhiteSpace(Notes))
            {
                await _pageDialogService.DisplayAlertAsync(message, "Notes", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// A read-only note leaves without asking. An editable note asks first, because leaving
        /// discards any unsaved edits.
        /// </summary>
        private async void Back()
        {
            IsBusy = true;

            if (Published)
            {
                await _navigationService.GoBackAsync();
            }
            else
            {
                if (await _pageDialogService.DisplayAlertAsync("Cancel", "Any unsaved progress will be lost, do you wish to continue?", "Yes", "No"))
                {
                    await _navigationService.GoBackAsync();
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// A null note means a new note: the id becomes 0 and the title shows today's short date.
        /// Published must already be set, because it decides whether the "(Readonly)" suffix is
        /// added.
        /// </summary>
        private void LoadNote(SiteReportNote note)
        {
            if (note == null)
            {
                _localId = 0;
                Title = $"Note - {DateTime.Now.ToShortDateString()}";
                return;
            }

            _localId = note.LocalId;

            if (Published)
            {
                Title = note.Reference + " (Readonly)";
            }
            else
            {
                Title = note.Reference;
            }

            NoteTitle = note.Title;
            _reference = note.Reference;
            Notes = note.Notes;

            // The photos are replaced only when the note has some. Otherwise the empty collection
            // created by the constructor stays in place.
            if (note.Photos != null && note.Photos.Any())
            {
                PhotosTaken = new ObservableCollection<PhotoPath>(note.Photos.Select(p => new PhotoPath
                {
                    AlbumPath = p.AlbumPath,
                    Path = p.Path,
                    Bytes = p.ImageBytes
                }));
            }
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            IsBusy = true;

            // Once a report is held, later arrivals, such as returning from PhotoView, keep the
            // current edits and do not reload the note.
            if (_siteReport != null)
            {
                IsBusy = false;
                return;
            }
                
            // Without a "SiteReport" parameter, nothing is loaded.
            if (parameters.TryGetValue("SiteReport", out SiteReport report) == false)
            {
                return;
            }

            _siteReport = report;
            Published = report.Complete;

            // "Note" is optional. When it is absent, note stays null and LoadNote takes the
            // new-note path.
            parameters.TryGetValue("Note", out SiteReportNote note);
            LoadNote(note);

            UpdatePhotoText();
            IsBusy = false;
        }

        /// <summary>
        /// For example, three photos give the label "Photos 3/5".
        /// </summary>
        private void UpdatePhotoText()
        {
            if (PhotosTaken == null)
            {
                PhotoText = $"Photos 0/5";
            }
            else
            {
                PhotoText = $"Photos {PhotosTaken.Count}/5";
            }
        }
    }
}
