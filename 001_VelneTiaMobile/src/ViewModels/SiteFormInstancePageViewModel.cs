/*
 * Drives a page that shows one site form instance as a list of answerable questions. On navigation
 * it takes the instance from the parameters, loads its form definition and stored copy through the
 * services, and builds one SiteFormAnswerViewModel per question, filled from the stored answer or
 * from defaults. Photo and signature commands edit those answer view models, with the view
 * supplying the signature pad through the SignatureFromStream, ClearSignature and ScrollToItem
 * delegates. Save writes the instance and every answer back. Submit validates, saves, marks the
 * instance complete, then either opens the signatures page or sends the instance and goes back.
 * IsBusy guards the long-running handlers.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
    /// <summary>
    /// Every command handler below is async void or synchronous, so callers are never awaited and
    /// errors are not returned to the command.
    /// </summary>
    public class SiteFormInstancePageViewModel : ViewModelBase
    {
        private SiteForm _siteForm;
        private SiteFormInstance _siteFormInstance;
        /// <summary>
        /// Replaced with a fresh collection in OnNavigatedTo before loading, so answers from an
        /// earlier instance are not mixed into the list.
        /// </summary>
        public ObservableCollection<SiteFormAnswerViewModel> _siteFormAnswerViewModels;
        private string _location;
        private bool _showPhoto;
        /// <summary>
        /// Path of the photo open in the full-size viewer; DeletePhoto with a null item uses it to
        /// find the owning answer.
        /// </summary>
        private string _showPhotoPath;
        private ImageSource _showPhotoSource;
        private bool _showSignature;
        /// <summary>
        /// The answer being signed between AddSignature and SaveSignature; null when no signature
        /// pad is open.
        /// </summary>
        private SiteFormAnswerViewModel SignatureAnswer;

        private IPageDialogService _pageDialogService { get; }
        private ISiteFormService _siteFormService { get; }
        private IPhotoService _photoService { get; }
        private ISiteFormInstanceService _siteFormInstanceService { get; }

        public SiteForm SiteForm {
            get
            {
                return _siteForm;
            }

            set
            {
                SetProperty(ref _siteForm, value);
            }
        }

        public SiteFormInstance SiteFormInstance
        {
            get
            {
                return _siteFormInstance;
            }

            set
            {
                SetProperty(ref _siteFormInstance, value);
            }
        }

        public ObservableCollection<SiteFormAnswerViewModel> SiteFormAnswerViewModels
        {
            get
            {
                return _siteFormAnswerViewModels;
            }

            set
            {
                SetProperty(ref _siteFormAnswerViewModels, value);
            }
        }

        public string Location
        {
            get
            {
                return _location;
            }

            set
            {
                SetProperty(ref _location, value);
            }
        }

        public bool ShowPhoto
        {
            get
            {
                return _showPhoto;
            }

            set
            {
                SetProperty(ref _showPhoto, value);
            }
        }

        public string ShowPhotoPath
        {
            get
            {
                return _showPhotoPath;
            }

            set
            {
                SetProperty(ref _showPhotoPath, value);
            }
        }

        public ImageSource ShowPhotoSource
        {
            get
            {
                return _showPhotoSource;
            }

            set
            {
                SetProperty(ref _showPhotoSource, value);
            }
        }

        public bool ShowSignature
        {
            get
            {
                return _showSignature;
            }

            set
            {
                SetProperty(ref _showSignature, value);
            }
        }

        /// <summary>
        /// Assigned by the view; SaveSignature calls it directly, so it must be set before
        /// SaveSignatureCommand can run or the call throws NullReferenceException.
        /// </summary>
        public Func<Task<byte[]>> SignatureFromStream { get; set; }
        public Action ClearSignature { get; set; }

        /// <summary>
        /// Optional view callback; AddPhoto invokes it with the null-conditional operator so an
        /// unset value is ignored.
        /// </summary>
        public Action<SiteFormAnswerViewModel> ScrollToItem { get; set; }

        public DelegateCommand<object> AddPhotoCommand { get; }
        public DelegateCommand<object> PhotoPressedCommand { get; }
        public DelegateCommand<object> DeletePhotoCommand { get; }
        public DelegateCommand HidePhotoCommand { get; }
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand SubmitCommand { get; }
        public DelegateCommand SyncCommand { get; }
        public DelegateCommand<object> AddSignatureCommand { get; }
        public DelegateCommand SaveSignatureCommand { get; }

        public SiteFormInstancePageViewModel(INavigationService navigationService, IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
           ISiteFormService siteFormService,
            IPhotoService photoService,
            ISiteFormInstanceService siteFormInstanceService) : base(navigationService, eventAggregator)
        {
            _siteFormService = siteFormService;
            _pageDialogService = pageDialogService;
            _photoService = photoService;
            _siteFormInstanceService = siteFormInstanceService;

            // The object-parameter commands get the tapped item from the view and have no
            // CanExecute predicate, so their handlers call CanExecute themselves.
            AddPhotoCommand = new DelegateCommand<object>(AddPhoto);
            PhotoPressedCommand = new DelegateCommand<object>(PhotoPressed);
            SaveCommand = new DelegateCommand(Save, CanExecute);
            HidePhotoCommand = new DelegateCommand(HidePhoto, CanExecute);
            DeletePhotoCommand = new DelegateCommand<object>(DeletePhoto);
            SubmitCommand = new DelegateCommand(Submit, CanExecute);
            SyncCommand = new DelegateCommand(Sync, CanExecute);
            AddSignatureCommand = new DelegateCommand<object>(AddSignature);
            SaveSignatureCommand = new DelegateCommand(SaveSignature, CanExecute);
        }

        /// <summary>
        /// Shows an action sheet and matches the returned button label; "Back" or any other result
        /// takes no photo but still scrolls to the answer.
        /// </summary>
        private async void AddPhoto(object item)
        {
            var answer = item as SiteFormAnswerViewModel;

            if (answer == null || !CanExecute())
            {
                return;
            }

            // An empty string is passed as the destroy button text.
            var result =  await _pageDialogService.DisplayActionSheetAsync("Photo", "Back", "", "Take photo", "Pick from gallery");

            switch (result)
            {
                case "Take photo":
                    await answer.TakePhoto();
                    break;
                case "Pick from gallery":
                    await answer.PickPhoto();
                    break;
            }

            ScrollToItem?.Invoke(answer);
        }

        /// <summary>
        /// Because ShowHidePhoto flips ShowPhoto, pressing a photo while the viewer is already open
        /// closes it instead of switching photos.
        /// </summary>
        private void PhotoPressed(object item)
        {
            var photo = item as PhotoPath;

            if (photo == null || !CanExecute())
            {
                return;
            }

            IsBusy = true;

            ShowHidePhoto(photo);

            IsBusy = false;
        }

        /// <summary>
        /// Two modes: a null item means the photo open in the viewer, found via ShowPhotoPath,
        /// after which the viewer is toggled closed; otherwise the item is a PhotoPath from an
        /// answer's list. The confirmation is asked before the item is checked.
        /// </summary>
        private async void DeletePhoto(object item)
        {
            var confirm = await _pageDialogService.DisplayAlertAsync("Delete", "Are you sure you wish to delete this photo?", "Yes", "No");

            if (!confirm)
            {
                return;
            }

            if (item == null)
            {
                // The first answer whose PhotosTaken contains that path owns the photo; if none
                // matches, nothing is deleted.
                var answerVm = SiteFormAnswerViewModels.FirstOrDefault(p => p.PhotosTaken.Any(q => q.Path == ShowPhotoPath));

                if(answerVm != null)
                {
                    answerVm.DeletePhotoTaken(ShowPhotoPath);
                }

                ShowHidePhoto(null);
                return;
            }

            var photo = item as PhotoPath;

            if (photo == null || !CanExecute())
            {
                return;
            }

            var answer = SiteFormAnswerViewModels.FirstOrDefault(p => p.PhotosTaken.Any(q => q.Path == photo.Path));

            if(answer != null)
            {
                answer.DeletePhotoTaken(photo.Path);
            }
        }

        /// <summary>
        /// Toggles the viewer and then clears the path and image source so the next PhotoPressed
        /// starts empty.
        /// </summary>
        private void HidePhoto()
        {
            ShowHidePhoto(null);

            ShowPhotoPath = string.Empty;
            ShowPhotoSource = null;
        }

        /// <summary>
        /// Only sets the path and source when the toggle makes the viewer visible. Example:
        /// ShowPhoto false with a photo becomes true and loads its bytes; ShowPhoto true with null
        /// becomes false and leaves the path as it was.
        /// </summary>
        private void ShowHidePhoto(PhotoPath photo)
        {
            ShowPhoto = !ShowPhoto;

            if (ShowPhoto && photo != null)
            {
                ShowPhotoPath = photo.Path;
                // The stream factory builds a new MemoryStream over the same byte array each time
                // the image source is read.
                ShowPhotoSource = ImageSource.FromStream(() => new MemoryStream(photo.Bytes));
            }
        }

        /// <summary>
        /// Published instances are read-only and have nothing to lose, so they go back without a
        /// prompt; otherwise the user must confirm discarding changes.
        /// </summary>
        private async void Cancel()
        {
            IsBusy = true;

            if (SiteFormInstance.Published)
            {
                await _navigationService.GoBackAsync();
                IsBusy = false;
                return;
            }

            var confirm = await _pageDialogService.DisplayAlertAsync("Cancel", "Any unsaved progress will be lost, do you wish to continue?", "Yes", "No");

            if (!confirm)
            {
                IsBusy = false;
                return;
            }

            await _navigationService.GoBackAsync();

            IsBusy = false;
        }

        /// <summary>
        /// The form definition is fetched with FormId from the instance passed in by navigation,
        /// and Location is copied from that object before it is replaced by the stored copy.
        /// Answers are built only after the reload, so they reflect persisted data.
        /// </summary>
        private async Task LoadSiteForm()
        {
            IsBusy = true;

            SiteForm = await _siteFormService.GetSiteForm(SiteFormInstance.FormId);
            
            // Published instances get a " - Readonly" suffix on the form's version name.
            Title = SiteFormInstance.Published ? SiteForm.VersionName + " - Readonly" : SiteForm.VersionName;
            
            Location = SiteFormInstance.Location;

            await LoadSiteFormInstance();

            // On the main thread, as the bound answer list is filled.
            LoadQuestionAnswers();


            IsBusy = false;
        }

        private async Task LoadSiteFormInstance()
        {
           // Replaces the navigation copy with the stored instance looked up by LocalId, including
           // its Answers.
           SiteFormInstance = await _siteFormService.GetSiteFormInstance(SiteFormInstance.LocalId);
        }

        /// <summary>
        /// Builds answer view models in the order of SiteForm.Questions, matching a stored answer
        /// by QuestionId and taking the first if several match. The question flags copied into each
        /// view model decide which inputs it offers.
        /// </summary>
        private void LoadQuestionAnswers()
        {
            foreach (var question in SiteForm.Questions)
            {
                var instanceAnswer = SiteFormInstance.Answers.FirstOrDefault(p => p.QuestionId == question.Id);

                var vm = new SiteFormAnswerViewModel
                {
                    QuestionId = question.Id,
                    InstanceAnswerId = instanceAnswer?.LocalId,
                    Question = question.Question,
                    Header = question.Header,
                    YesNoNa = question.YesNoNa,
                    Notes = question.Notes,
                    Photos =  question.Images,
                    DateTime = question.DateTime,
                    Signature = question.Signature
                };

                // No stored answer yet: all choices off, empty notes and name, no signature, and
                // date and time set to now. PhotosTaken is not assigned on this path.
                if (instanceAnswer == null)
                {
                    vm.Yes = false;
                    vm.No = false;
                    vm.NA = false;
                    vm.NotesText = string.Empty;
                    vm.PhotosAdded = false;
                    vm.Date = System.DateTime.Now.Date;
                    vm.Time = System.DateTime.Now.TimeOfDay;
                    vm.SignCommandText = "Sign";
                    vm.SignatureBytes = null;
                    vm.SignatureName = string.Empty;
                }
                else
                {
                    vm.Yes = instanceAnswer.Yes;
                    vm.No = instanceAnswer.No;
                    vm.NA = instanceAnswer.NA;
                    vm.NotesText = instanceAnswer.NotesText;
                    // PhotosAdded is true only when the stored list exists and has at least one
                    // photo; the photos are copied into new PhotoPath objects rather than sharing
                    // the stored ones.
                    vm.PhotosAdded = instanceAnswer.PhotosTaken != null && instanceAnswer.PhotosTaken.Any();
                    vm.PhotosTaken = vm.PhotosAdded ? instanceAnswer.PhotosTaken.Select(p => new PhotoPath
                    {
                        AlbumPath = p.AlbumPath,
                        Path = p.Path,
                        Bytes = p.Bytes,
                    }).ToList() : new List<PhotoPath>();
                    vm.ShowDateTime = instanceAnswer.ShowDateTime;
                    vm.Date = instanceAnswer.Date;
                    vm.Time = instanceAnswer.Time;
                    vm.SignatureName = instanceAnswer.SignatureName;
                    // The button reads "Re-sign" only when the stored signature has at least one
                    // byte.
                    vm.SignCommandText = (instanceAnswer.SignatureBytes != null && instanceAnswer.SignatureBytes.Any()) ? "Re-sign" : "Sign";
                    vm.SignatureBytes = instanceAnswer.SignatureBytes;
                }

                SiteFormAnswerViewModels.Add(vm);
            }
        }

        /// <summary>
        /// Saves, then leaves the page; IsBusy is cleared only after navigation returns.
        /// </summary>
        private async void Save()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            await SaveSiteFormInstance();

            await _navigationService.GoBackAsync();

            IsBusy = false;
        }

        /// <summary>
        /// Saves the location on the instance first, then each answer: an existing stored answer
        /// with the same QuestionId is updated in place, otherwise a new stored answer is created.
        /// Matching uses the Answers loaded in LoadSiteFormInstance.
        /// </summary>
        private async Task SaveSiteFormInstance()
        {
            _siteFormInstance.Location = Location;

            await _siteFormInstanceService.Update(_siteFormInstance);

            foreach (var answer in SiteFormAnswerViewModels)
            {
                var instanceAnswer = SiteFormInstance.Answers.FirstOrDefault(p => p.QuestionId == answer.QuestionId);

                if (instanceAnswer != null)
                {
                    instanceAnswer.ShowDateTime = answer.ShowDateTime;
                    instanceAnswer.Date = answer.Date;
                    instanceAnswer.NA = answer.NA;
                    instanceAnswer.No = answer.No;
                    instanceAnswer.NotesText = answer.NotesText;
                    // Photos are rebuilt from the view model each save, tagged with
                    // InstanceAnswerId, or 0 when the view model had no stored answer.
                    instanceAnswer.PhotosTaken = answer.PhotosTaken.Select(p => new SiteFormInstanceAnswerPhoto
                    {
                        AlbumPath = p.AlbumPath,
                        InstanceAnswerId = answer.InstanceAnswerId ?? 0,
                        Path = p.Path,
                        Bytes = p.Bytes,
                    }).ToList();
                    instanceAnswer.SignatureBytes = answer.SignatureBytes;
                    instanceAnswer.Time = answer.Time;
                    instanceAnswer.Yes = answer.Yes;
                    instanceAnswer.SignatureName = answer.SignatureName;

                    await _siteFormService.UpdateSiteFormInstanceAnswer(instanceAnswer);
                    continue;
                }

                // New answers also copy the question text and flags, so the stored answer carries
                // what the question asked for.
                var newInstanceAnswer = new SiteFormInstanceAnswer
                {
                    QuestionId = answer.QuestionId,
                    InstanceId = SiteFormInstance.LocalId,
                    Question = answer.Question,
                    Date = answer.Date,
                    NA = answer.NA,
                    No = answer.No,
                    NotesText = answer.NotesText,
                    PhotosTaken = answer.PhotosTaken.Select(p => new SiteFormInstanceAnswerPhoto {
                        AlbumPath = p.AlbumPath,
                        InstanceAnswerId = answer.InstanceAnswerId ?? 0,
                        Path = p.Path,
                        Bytes = p.Bytes,
                    }).ToList(),
                    SignatureBytes = answer.SignatureBytes,
                    Time = answer.Time,
                    Yes = answer.Yes,
                    SignatureName = answer.SignatureName,
                    DateTime = answer.DateTime,
                    Notes = answer.Notes,
                    Photos = answer.Photos,
                    Signature = answer.Signature,
                    YesNoNa = answer.YesNoNa,
                    ShowDateTime = answer.ShowDateTime
                };

                await _siteFormService.CreateSiteFormInstanceAnswer(newInstanceAnswer);
            }
        }

        /// <summary>
        /// App.LastTapped gives a 10-second window after a successful submit in which further taps
        /// are ignored. Example: a valid submit at t sets LastTapped; a tap at t+5 sees t+10 &gt;
        /// t+5 and returns. It is set only after validation passes, so an invalid form can be
        /// resubmitted at once.
        /// </summary>
        private async void Submit()
        {
            if (App.LastTapped.HasValue && App.LastTapped.Value.AddSeconds(10) > System.DateTime.Now)
            {
                return;
            }

            if (IsBusy)
            {
                return;
            }

            if (!await ValidForm())
            {
                return;
            }

            App.LastTapped = System.DateTime.Now;
            IsBusy = true;

            await SaveSiteFormInstance();
            // Completion runs after the save so the completed instance includes the latest
            // answers.
            await _siteFormService.CompleteSiteFormInstance(SiteFormInstance);

            // When signatures are required, the "../" prefix makes Prism replace this page with
            // the signatures page, passing the instance id and the required count; otherwise the
            // instance is sent and the page is left.
            if (SiteForm.SignaturesRequired > 0)
            {
                var navigationParams = new NavigationParameters
                {
                    { "SiteFormInstanceId", SiteFormInstance.LocalId},
                    { "SiteFormSignaturesRequired", SiteForm.SignaturesRequired}
                };

                await _navigationService.NavigateAsync("../SiteFormInstanceSignatures", navigationParams);
            }
            else
            {
                await SyncForm();
                await _navigationService.GoBackAsync();
            }

            IsBusy = false;
        }

        /// <summary>
        /// Opens the Sync page in place of this one without saving the current answers.
        /// </summary>
        private async void Sync()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            await _navigationService.NavigateAsync("../Sync");

            IsBusy = false;
        }

        /// <summary>
        /// Gathers one line per missing item and shows them all in a single alert. Yes/No/NA
        /// questions need at least one choice; signature questions need a non-blank name and a
        /// non-empty signature. Example: a signature question with a name but no bytes adds only
        /// "Question: Signature".
        /// </summary>
        private async Task<bool> ValidForm()
        {
            const string heading = "The following information is required.";

            var builder = new StringBuilder();
            var valid = true;

            foreach (var questionAnswer in SiteFormAnswerViewModels)
            {
                if (questionAnswer.YesNoNa && !questionAnswer.Yes && !questionAnswer.No && !questionAnswer.NA)
                {
                    builder.AppendLine($"{questionAnswer.Question}: Yes/No/Na");
                    valid = false;
                }

                if (questionAnswer.Signature)
                {
                    if (string.IsNullOrWhiteSpace(questionAnswer.SignatureName))
                    {
                        builder.AppendLine($"{questionAnswer.Question}: Signature Name");
                        valid = false;
                    }

                    if (questionAnswer.SignatureBytes == null || !questionAnswer.SignatureBytes.Any())
                    {
                        builder.AppendLine($"{questionAnswer.Question}: Signature");
                        valid = false;
                    }
                }
            }


            if (!valid)
            {
                await _pageDialogService.DisplayAlertAsync(heading, builder.ToString(), "OK");
            }

            return valid;
        }

        /// <summary>
        /// Sends the stored instance by LocalId, so it must run after SaveSiteFormInstance for the
        /// latest answers to be sent.
        /// </summary>
        private async Task SyncForm()
        {
            await _siteFormService.SendSiteFormInstance(SiteFormInstance.LocalId);
        }

        /// <summary>
        /// Remembers which answer the pad belongs to; SaveSignature later writes to it.
        /// </summary>
        private void AddSignature(object item)
        {
            var answer = item as SiteFormAnswerViewModel;

            if (answer == null || !CanExecute())
            {
                return;
            }

            SignatureAnswer = answer;

            ShowSignature = true;
        }

        /// <summary>
        /// Reads the pad image from the view, marks the answer as signed, clears the pad and
        /// forgets the answer. The pad is hidden even when no answer was selected. The returned
        /// bytes are not checked for emptiness here; ValidForm rejects empty signatures at submit.
        /// </summary>
        private async void SaveSignature()
        {
            if (SignatureAnswer != null)
            {
                SignatureAnswer.SignatureBytes = await SignatureFromStream();
                SignatureAnswer.SignCommandText = "Re-sign";
                ClearSignature();
                SignatureAnswer = null;
            }
            
            ShowSignature = false;
        }

        /// <summary>
        /// Clears the submit window each time the page is shown. Without a "SiteFormInstance"
        /// parameter, such as when returning to the page, nothing is reloaded and the current list
        /// stays as it is.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            App.LastTapped = null;

            if (!parameters.TryGetValue("SiteFormInstance", out SiteFormInstance siteFormInstance))
            {
                return;
            }

            SiteFormInstance = siteFormInstance;
            SiteFormAnswerViewModels = new ObservableCollection<SiteFormAnswerViewModel>();

            await LoadSiteForm();
        }
    }
}
