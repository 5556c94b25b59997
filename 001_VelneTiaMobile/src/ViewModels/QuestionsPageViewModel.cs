/*
 * Drives a hazard-question checklist for one daily risk assessment and one question category. On
 * navigation in, LoadQuestions merges the category's default questions with answers already stored
 * for the assessment and shows them sorted by question text. Users tick Yes/No/NA, add notes and
 * custom questions, and edit each question's control measures in an overlay or on a separate page.
 * Save writes every answer, and its control measures, back through the services. For the "PPE"
 * category, a single photo per assessment can be attached, viewed or replaced. CurrentQuestion and
 * ControlMeasures are shared between the overlay commands and must be set by
 * DisplayControlMeasures first.
 */
namespace VelneTia.Mobile.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Navigation;
    using Prism.Services;
    using VelneTia.Mobile.Services;
    using VelneTia.Mobile.Models;
    using VelneTia.Mobile.Events;
    using System.IO;
    using VelneTia.ViewModels;
    using Xamarin.Forms;
    using Plugin.Media;
    using Plugin.Media.Abstractions;

    /// <summary>
    /// The answer list and its overlay and photo state live only in this view model; the services
    /// are the persistent store, read on navigation and written on Save or when control measures
    /// are saved.
    /// </summary>
    public class QuestionsPageViewModel : ViewModelBase
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly IDocumentQuestionService _documentQuestionService;
        private readonly IDailyRiskAssessmentDocumentAnswerService _dailyRiskAssessmentDocumentAnswerService;
        private readonly IControlMeasureService _controlMeasureService;
        private readonly IPPEPhotoService _ppePhotoService;
        private readonly IPhotoService _photoService;

        /// <summary>
        /// Replaced as a whole by LoadQuestions; EnterQuestion appends to it in place. Its items'
        /// DocumentAnswerId values are the keys used to match the control-measure overlay back to a
        /// question.
        /// </summary>
        private ObservableCollection<QuestionAnswerViewModel> _questions;
        public ObservableCollection<QuestionAnswerViewModel> Questions
        {
            get => _questions;
            set => SetProperty(ref _questions, value);
        }

        /// <summary>
        /// Set from the "DailyRiskAssessmentId" navigation parameter. It keys every answer and
        /// photo read or written here, and is passed back on Save.
        /// </summary>
        public int DailyRiskAssessmentId { get; set; }
        /// <summary>
        /// Set from the "QuestionCategory" navigation parameter. It is stored as each answer's Key,
        /// filters stored answers, and the value "PPE" turns on the photo feature.
        /// </summary>
        public string QuestionCategory { get; set; }


        private bool _allowAdd;
        public bool AllowAdd
        {
            get => _allowAdd;
            set => SetProperty(ref _allowAdd, value);
        }

        /// <summary>
        /// Toggled by Add and closed by EnterQuestion; shows the entry box for a custom question.
        /// </summary>
        private bool _showAddBox;
        public bool ShowAddBox
        {
            get => _showAddBox;
            set => SetProperty(ref _showAddBox, value);
        }

        private string _enteredQuestion;
        public string EnteredQuestion
        {
            get => _enteredQuestion;
            set => SetProperty(ref _enteredQuestion, value);
        }

        /// <summary>
        /// True while the control-measure overlay is open. Each place that flips it also sets
        /// MainScreenOpacity to 0.4 when open and to 1 when closed.
        /// </summary>
        private bool _showControlMeasures;
        public bool ShowControlMeasures
        {
            get => _showControlMeasures;
            set => SetProperty(ref _showControlMeasures, value);
        }
        private double _mainScreenOpacity;
        public double MainScreenOpacity
        {
            get => _mainScreenOpacity;
            set => SetProperty(ref _mainScreenOpacity, value);
        }

        /// <summary>
        /// Working copy of the control-measure texts for CurrentQuestion. Taps remove entries from
        /// it, and SaveControlMeasures persists exactly what is left.
        /// </summary>
        private ObservableCollection<string> _controlMeasures;
        public ObservableCollection<string> ControlMeasures
        {
            get => _controlMeasures;
            set => SetProperty(ref _controlMeasures, value);
        }

        /// <summary>
        /// Set only by LoadQuestions: true for the "PPE" category, false otherwise.
        /// </summary>
        private bool _showAddPhoto;
        public bool ShowAddPhoto
        {
            get => _showAddPhoto;
            set => SetProperty(ref _showAddPhoto, value);
        }

        /// <summary>
        /// Shows the photo overlay. AddPhoto opens it when a photo already exists; CloseAddPhoto
        /// and ReplacePhoto hide it.
        /// </summary>
        private bool _showPPEPhoto;
        public bool ShowPPEPhoto
        {
            get => _showPPEPhoto;
            set => SetProperty(ref _showPPEPhoto, value);
        }

        private ImageSource _ppePhotoSource;
        public ImageSource PPEPhotoSource
        {
            get => _ppePhotoSource;
            set => SetProperty(ref _ppePhotoSource, value);
        }


        /// <summary>
        /// The question whose control-measure overlay is open. DisplayControlMeasures sets it;
        /// LoadControlMeasures, AddControlMeasures and SaveControlMeasures read it;
        /// SaveControlMeasures clears it again.
        /// </summary>
        private QuestionAnswerViewModel CurrentQuestion { get; set; }

        public DelegateCommand RefreshDeliveryQuestionsCommand { get; }
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand AddCommand { get; }
        public DelegateCommand EnterQuestionCommand { get; }
        public DelegateCommand<object> ShowControlMeasuresCommand { get; }
        public DelegateCommand RefreshControlMeasuresCommand { get; }
        public DelegateCommand<object> ControlMeasureSelectedCommand { get; }
        public DelegateCommand AddControlMeasuresCommand { get; }
        public DelegateCommand SaveControlMeasuresCommand { get; }
        public DelegateCommand AddPhotoCommand { get; }
        public DelegateCommand CloseAddPhotoCommand { get; }
        public DelegateCommand ReplacePhotoCommand { get; }

        public QuestionsPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService pageDialogService,
            IDocumentQuestionService documentQuestionService, IDailyRiskAssessmentDocumentAnswerService dailyRiskAssessmentDocumentAnswerService, IControlMeasureService controlMeasureService, IPPEPhotoService ppePhotoService, IPhotoService photoService)
            : base(navigationService, eventAggregator)
        {
            this._pageDialogService = pageDialogService;
            this._documentQuestionService = documentQuestionService;
            this._dailyRiskAssessmentDocumentAnswerService = dailyRiskAssessmentDocumentAnswerService;
            this._controlMeasureService = controlMeasureService;
            this._photoService = photoService;
            this._ppePhotoService = ppePhotoService;

            // Most commands are gated on the base class CanExecute.
            this.SaveCommand = new DelegateCommand(this.Save, this.CanExecute);
            this.AddCommand = new DelegateCommand(this.Add, this.CanExecute);
            this.EnterQuestionCommand = new DelegateCommand(this.EnterQuestion, this.CanExecute);
            // These two commands take the tapped item as a parameter and call CanExecute
            // themselves instead.
            this.ShowControlMeasuresCommand = new DelegateCommand<object>(this.DisplayControlMeasures);
            RefreshControlMeasuresCommand = new DelegateCommand(this.RefreshControlMeasures, this.CanExecute);
            ControlMeasureSelectedCommand = new DelegateCommand<object>(this.ControlMeasureSelected);
            AddControlMeasuresCommand = new DelegateCommand(AddControlMeasures, CanExecute);
            SaveControlMeasuresCommand = new DelegateCommand(SaveControlMeasures, CanExecute);
            AddPhotoCommand = new DelegateCommand(AddPhoto, CanExecute);
            CloseAddPhotoCommand = new DelegateCommand(CloseAddPhoto, CanExecute);
            ReplacePhotoCommand = new DelegateCommand(ReplacePhoto, CanExecute);
        }

        /// <summary>
        /// Hides the PPE photo overlay. No stored photo is changed.
        /// </summary>
        private void CloseAddPhoto()
        {
            IsBusy = true;
            ShowPPEPhoto = false;
            IsBusy = false;
        }

        /// <summary>
        /// Asks for a new photo source, stores the picked or taken image as another PPE photo
        /// record for this assessment, then closes the overlay. Exceptions are published as
        /// ExceptionEvent rather than thrown, because an async void method has no caller to catch
        /// them.
        /// </summary>
        private async void ReplacePhoto()
        {
            try
            {
                IsBusy = true;

                // The arguments are the title, the cancel button "Back", the destruction button
                // text "" and the two choices. The switch below matches on the returned button
                // text.
                string action = await _pageDialogService.DisplayActionSheetAsync("Photo", "Back", "", "Take photo", "Pick from gallery");

                MediaFile photo = null;
                switch (action)
                {
                    case "Take photo":
                        photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { CompressionQuality = 80, PhotoSize = PhotoSize.Full, SaveToAlbum = true });
                        break;
                    case "Pick from gallery":
                        photo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { CompressionQuality = 80, PhotoSize = PhotoSize.Full });
                        break;
                }

                // Choosing "Back", or cancelling the camera or the gallery, leaves photo null. In
                // that case the method exits without storing anything and with the overlay still
                // open.
                if (photo == null)
                {
                    IsBusy = false;
                    return;
                }

                // Only the file paths are stored; the image itself stays where the media plugin
                // saved it.
                var ppe = new PPEPhoto { DailyRiskAssessmentId = DailyRiskAssessmentId, ImagePath = photo.Path, AlbumPath = photo.AlbumPath };
                await _ppePhotoService.AddPPEPhoto(ppe);

                ShowPPEPhoto = false;

                IsBusy = false;
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                IsBusy = false;
            }
        }

        /// <summary>
        /// If a PPE photo already exists for this assessment, it is displayed in the overlay. If
        /// none exists, the user is asked to take or pick one, and it is stored without being
        /// shown. Errors are published the same way as in ReplacePhoto.
        /// </summary>
        private async void AddPhoto()
        {
            try
            {
                IsBusy = true;

                // GetPPEPhoto returns a single photo per assessment id, so viewing takes priority
                // over adding.
                PPEPhoto photo = await _ppePhotoService.GetPPEPhoto(this.DailyRiskAssessmentId);
                if (photo != null)
                {
                    PPEPhotoSource = ImageSource.FromFile(photo.ImagePath);
                    ShowPPEPhoto = true;
                    IsBusy = false;
                    return;
                }

                // Same prompt and options as ReplacePhoto. "Back" or a cancelled picker leaves
                // takenPhoto null.
                string action = await _pageDialogService.DisplayActionSheetAsync("Photo", "Back", "", "Take photo", "Pick from gallery");

                MediaFile takenPhoto = null;
                switch (action)
                {
                    case "Take photo":
                        takenPhoto = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { CompressionQuality = 80, PhotoSize = PhotoSize.Full, SaveToAlbum = true });
                        break;
                    case "Pick from gallery":
                        takenPhoto = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { CompressionQuality = 80, PhotoSize = PhotoSize.Full });
                        break;
                }

                if (takenPhoto == null)
                {
                    IsBusy = false;
                    return;
                }

                // After storing, ShowPPEPhoto is not set, so the user sees the new photo only on
                // the next AddPhoto.
                photo = new PPEPhoto { DailyRiskAssessmentId = DailyRiskAssessmentId, ImagePath = takenPhoto.Path, AlbumPath = takenPhoto.AlbumPath };
                await _ppePhotoService.AddPPEPhoto(photo);

                IsBusy = false;
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens or closes the control-measure overlay for the tapped question. Each call flips the
        /// visibility and reloads ControlMeasures from that question, so tapping again closes the
        /// overlay.
        /// </summary>
        private void DisplayControlMeasures(object item)
        {
            if (!(item is QuestionAnswerViewModel question))
            {
                return;
            }

            if (!CanExecute())
            {
                return;
            }

            IsBusy = true;

            CurrentQuestion = question;
            // The dimmed main screen (0.4) marks the overlay as modal.
            ShowControlMeasures = !ShowControlMeasures;
            MainScreenOpacity = ShowControlMeasures ? 0.4 : 1;
            this.LoadControlMeasures();
            IsBusy = false;
        }

        /// <summary>
        /// Copies the control-measure texts of the question matching CurrentQuestion into a new
        /// ControlMeasures collection. Because it is a copy, removals in the overlay do not touch
        /// the question until SaveControlMeasures. It looks the question up again by
        /// DocumentAnswerId, because LoadQuestions may have replaced the Questions instances.
        /// </summary>
        private void LoadControlMeasures()
        {
            QuestionAnswerViewModel question = this.Questions.FirstOrDefault(p => p.DocumentAnswerId == this.CurrentQuestion.DocumentAnswerId);
            if (question != null)
            {
                // If no question matches, the previous ControlMeasures collection is left as it
                // was.
                this.ControlMeasures = new ObservableCollection<string>(question.ControlMeasures.Select(p => p.DocumentQuestion.Question));
            }
        }

        /// <summary>
        /// Opens the "ControlMeasures" page for CurrentQuestion and passes it the current texts.
        /// When the user returns with a "DocumentAnswerId" parameter, OnNavigatedTo reloads the
        /// measures from the service.
        /// </summary>
        private async void AddControlMeasures()
        {
            IsBusy = true;

            // "ShowAddNewControlMeasure" = true lets the target page add entries. The list is
            // passed as a snapshot via ToList.
            NavigationParameters parameters = new NavigationParameters
            {
                { "DocumentAnswerId", this.CurrentQuestion.DocumentAnswerId },
                { "DocumentAnswer", this.CurrentQuestion.DocumentQuestion.Question },
                { "ControlMeasures", this.ControlMeasures.ToList() },
                { "ShowAddNewControlMeasure", true }
            };
            await _navigationService.NavigateAsync("ControlMeasures", parameters);

            IsBusy = false;
        }

        /// <summary>
        /// Persists the overlay's remaining texts for CurrentQuestion, copies them onto the
        /// matching question, clears the overlay state and closes it. When ControlMeasures is null,
        /// nothing is saved and the overlay stays as it is.
        /// </summary>
        private async void SaveControlMeasures()
        {
            if (this.CurrentQuestion == null)
            {
                return;
            }

            IsBusy = true;

            // Every remaining text becomes a ControlMeasure linked to the same DocumentAnswerId.
            // For example, the texts ["Gloves", "Barrier"] give two records that share the
            // question's id.
            if (this.ControlMeasures != null)
            {
                await _controlMeasureService.AddControlMeasuresByDailyRiskAssessmentDocumentAnswer(this.CurrentQuestion.DocumentAnswerId,
                    this.ControlMeasures.Select(p => new ControlMeasure { DailyRiskAssessmentDocumentAnswerId = this.CurrentQuestion.DocumentAnswerId, Value = p }).ToList());
                // The question is looked up again in Questions, so the update lands on the
                // instance the list currently displays.
                this.CurrentQuestion = this.Questions.FirstOrDefault(p => p.DocumentAnswerId == this.CurrentQuestion.DocumentAnswerId);
                this.CurrentQuestion.ControlMeasures = this.ControlMeasures != null ?
                    new List<ControlMeasureSelectedViewModel>(this.ControlMeasures.Select(p => new ControlMeasureSelectedViewModel
                    {
                        DocumentQuestion = new DocumentQuestionViewModel { Question = p },
                        Selected = true
                    })) : new List<ControlMeasureSelectedViewModel>();
                // Clearing both fields means the next overlay must start from
                // DisplayControlMeasures.
                this.CurrentQuestion = null;
                this.ControlMeasures = null;

                this.ShowControlMeasures = !this.ShowControlMeasures;
                this.MainScreenOpacity = this.ShowControlMeasures ? 0.4 : 1;
            }

            IsBusy = false;
        }

        private void RefreshControlMeasures()
        {
        }

        /// <summary>
        /// Handles a tap on a control-measure text in the overlay by removing it from the working
        /// list. Taps on blank text or on an empty list are ignored.
        /// </summary>
        private void ControlMeasureSelected(object item)
        {
            if (!(item is string controlMeasure))
            {
                return;
            }

            if (!CanExecute())
            {
                return;
            }

            IsBusy = true;
            if (!string.IsNullOrWhiteSpace(controlMeasure) && this.ControlMeasures != null && this.ControlMeasures.Any())
            {
                // Matching is by string equality, and only the first match is removed. If "Gloves"
                // appears twice, one tap leaves one "Gloves".
                string removeControlMeasure = this.ControlMeasures.FirstOrDefault(p => p == controlMeasure);
                if (removeControlMeasure != null)
                {
                    this.ControlMeasures.Remove(removeControlMeasure);
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Appends a custom question with a new random DocumentAnswerId and an empty
        /// control-measure list. It is persisted only on Save. Blank or whitespace input adds
        /// nothing, but the box is cleared and closed either way.
        /// </summary>
        private void EnterQuestion()
        {
            if (!string.IsNullOrWhiteSpace(this.EnteredQuestion))
            {
                // Custom questions always offer control measures and use the 15-star notes column.
                // They do not get NotesAvailable or an image.
                Questions.Add(new QuestionAnswerViewModel
                {
                    DocumentAnswerId = Guid.NewGuid(),
                    DocumentQuestion = new DocumentQuestionViewModel { Question = this.EnteredQuestion },
                    ControlMeasuresAvailable = true,
                    NotesControlMeasuresColumnWidth = new GridLength(15, GridUnitType.Star),
                    ControlMeasures = new List<ControlMeasureSelectedViewModel>()
                });
            }

            EnteredQuestion = string.Empty;
            ShowAddBox = false;
        }

        /// <summary>
        /// Toggles the entry box and starts it empty.
        /// </summary>
        private void Add()
        {
            EnteredQuestion = string.Empty;
            ShowAddBox = !ShowAddBox;
        }

        /// <summary>
        /// Writes every question's answer and its control measures, then goes back and passes the
        /// assessment id to the previous page. It runs in list order and awaits each write before
        /// the next.
        /// </summary>
        private async void Save()
        {
            IsBusy = true;

            if (await this.ValidForm())
            {
                foreach (var question in this.Questions)
                {
                    // The same DocumentAnswerId as loaded, or as generated in LoadQuestions or
                    // EnterQuestion, keys each update. Key carries the category so that
                    // LoadQuestions can filter on it later.
                    await _dailyRiskAssessmentDocumentAnswerService.UpdateDailyRiskAssessmentDocumentAnswer(new DailyRiskAssessmentDocumentAnswer
                    {
                        Key = this.QuestionCategory,
                        DailyRiskAssessmentId = this.DailyRiskAssessmentId,
                        DocumentAnswerId = question.DocumentAnswerId,
                        HazardQuestion = question.DocumentQuestion.Question,
                        HazardAnswer = GetAnswer(question)
                    });

                    // Questions with a null or empty control-measure list skip this call, so their
                    // stored measures are left as they were.
                    if (question.ControlMeasures != null && question.ControlMeasures.Any())
                    {
                        await _controlMeasureService.AddControlMeasuresByDailyRiskAssessmentDocumentAnswer(question.DocumentAnswerId, question.ControlMeasures.Select(p => new ControlMeasure
                        {
                            DailyRiskAssessmentDocumentAnswerId = question.DocumentAnswerId,
                            Value = p.DocumentQuestion.Question
                        }).ToList());
                    }
                }

                NavigationParameters parameters = new NavigationParameters
                {
                    {
                        "DailyRiskAssessmentId", this.DailyRiskAssessmentId
                    }
                };

                // Runs only after all writes have completed.
                await _navigationService.GoBackAsync(parameters);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Encodes the answer as one string: the first ticked option (Yes before No before NA),
        /// then a space and the notes. For example, Yes with notes "ladder damaged" gives "Yes
        /// ladder damaged". Nothing ticked with null notes gives " ". LoadQuestions parses this
        /// format back.
        /// </summary>
        string GetAnswer(QuestionAnswerViewModel question)
        {
            var value = string.Empty;
            if (question.Yes)
            {
                value += "Yes";
            }
            else if (question.No)
            {
                value += "No";
            }
            else if (question.NA)
            {
                value += "NA";
            }

            // The space is always added, even when no option is ticked, so the notes always start
            // after the first space.
            value += " " + question.Notes;
            return value;
        }

        /// <summary>
        /// Returns true for every form, so Save always goes on to persist.
        /// </summary>
        private async Task<bool> ValidForm()
        {
            return true;
        }

        /// <summary>
        /// Serves two entries to the page. A navigation without a "DocumentAnswerId" is the initial
        /// load of a category. A navigation with one is the return from the control-measures page,
        /// which only refreshes measures.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The initial load needs both "DailyRiskAssessmentId" and "QuestionCategory". If
            // either is missing, the method returns after resetting the opacity, and nothing is
            // loaded.
            if (!parameters.TryGetValue("DocumentAnswerId", out Guid? documentAnswerId) || !documentAnswerId.HasValue)
            {
                this.MainScreenOpacity = 1;
                if (!parameters.TryGetValue("DailyRiskAssessmentId", out int dailyRiskAssessmentId))
                {
                    return;
                }

                if (!parameters.TryGetValue("QuestionCategory", out string questionCategory))
                {
                    return;
                }

                // These flags are optional; a missing one stays false.
                parameters.TryGetValue("ShowNotes", out bool showNotes);
                parameters.TryGetValue("ShowControlMeasures", out bool showControlMeasures);
                parameters.TryGetValue("AllowAdd", out bool allowAdd);

                this.DailyRiskAssessmentId = dailyRiskAssessmentId;
                // The category also becomes the page title.
                this.QuestionCategory = this.Title = questionCategory;
                this.AllowAdd = allowAdd;
                await this.LoadQuestions(questionCategory, showNotes, showControlMeasures);
            }
            else
            {
                // Reloads stored measures for every question, then refreshes the overlay list for
                // CurrentQuestion. CurrentQuestion therefore has to be the question sent by
                // AddControlMeasures.
                await LoadQuestionControlMeasures();
                LoadControlMeasures();
            }
        }

        /// <summary>
        /// Builds the question list from three sources. If nothing is stored yet, each default
        /// question is saved with a blank answer. Otherwise, stored answers are restored, matched
        /// to default questions by exact text. Then any default questions still missing are added,
        /// and the list is styled for the category and sorted by text.
        /// </summary>
        private async Task LoadQuestions(string questionCategory, bool showNotes, bool showControlMeasures)
        {
            IsBusy = true;

            // Any category whose name contains "Permit" labels the notes button " Permit Number ",
            // with its surrounding spaces; all others use "Notes".
            string notesButtonTitle = questionCategory.Contains("Permit") ? " Permit Number " : "Notes";
            List<DocumentQuestionViewModel> categoryQuestions = await _documentQuestionService.GetDocumentQuestionsByCategoryName(questionCategory);

            List<DailyRiskAssessmentDocumentAnswer> existingAnswers = await _dailyRiskAssessmentDocumentAnswerService.GetDailyRiskAssessmentDocumentAnswersByDailyRiskAssessmentId(this.DailyRiskAssessmentId);

            // The service returns the answers of every category of the assessment, so only this
            // category's answers are kept.
            existingAnswers = existingAnswers.Where(p => p.Key == questionCategory).ToList();

            List<QuestionAnswerViewModel> questions = new List<QuestionAnswerViewModel>();
            // On the first visit to a category, blank answers are stored straight away, so every
            // default question already has a persisted DocumentAnswerId before Save.
            if (existingAnswers == null || !existingAnswers.Any())
            {
                foreach (var question in categoryQuestions)
                {
                    var answer = new DailyRiskAssessmentDocumentAnswer
                    {
                        Key = this.QuestionCategory,
                        DailyRiskAssessmentId = this.DailyRiskAssessmentId,
                        DocumentAnswerId = Guid.NewGuid(),
                        HazardQuestion = question.Question,
                        HazardAnswer = string.Empty
                    };

                    // Awaited one at a time, in the order of the default questions.
                    await _dailyRiskAssessmentDocumentAnswerService.UpdateDailyRiskAssessmentDocumentAnswer(answer);
                    questions.Add(new QuestionAnswerViewModel
                    {
                        DocumentAnswerId = answer.DocumentAnswerId,
                        DocumentQuestion = new DocumentQuestionViewModel { Question = answer.HazardQuestion },
                        ControlMeasuresAvailable = showControlMeasures,
                        NotesAvailable = showNotes,
                        ControlMeasures = new List<ControlMeasureSelectedViewModel>(),
                        HasImage = question.Image != null && question.Image.Length > 0,
                        Image = ImageSource.FromStream(() => new MemoryStream(question.Image)),
                        NotesButtonTitle = notesButtonTitle
                    });
                }
            }
            else
            {
                foreach (var existingAnswer in existingAnswers)
                {
                    // Text equality is the only link between a stored answer and its default
                    // question, which supplies the image. Answers whose text matches no default
                    // question, such as custom ones added with EnterQuestion, go to the else
                    // branch without an image.
                    var categoryQuestion = categoryQuestions.FirstOrDefault(p => p.Question == existingAnswer.HazardQuestion);
                    var notes = string.Empty;
                    // Notes are everything after the first space. "Yes ladder damaged" gives
                    // "ladder damaged", and " " gives "". If there is no space, IndexOf returns
                    // -1, Remove(0, 0) removes nothing, and the whole answer becomes the notes.
                    if (existingAnswer.HazardAnswer.Split(' ').Length > 0)
                    {
                        notes = existingAnswer.HazardAnswer.Remove(0, existingAnswer.HazardAnswer.IndexOf(' ') + 1);
                    }

                    if (categoryQuestion != null)
                    {
                        // Ticks are restored by prefix: "No gloves" sets No, and "NA" sets NA.
                        // Stored measure texts become pre-selected items.
                        questions.Add(new QuestionAnswerViewModel
                        {
                            DocumentAnswerId = existingAnswer.DocumentAnswerId,
                            DocumentQuestion = categoryQuestion,
                            Yes = existingAnswer.HazardAnswer.StartsWith("Yes"),
                            No = existingAnswer.HazardAnswer.StartsWith("No"),
                            NA = existingAnswer.HazardAnswer.StartsWith("NA"),
                            Notes = notes,
                            ControlMeasuresAvailable = showControlMeasures,
                            NotesAvailable = showNotes,
                            ControlMeasures = existingAnswer.ControlMeasures != null ? new List<ControlMeasureSelectedViewModel>(
                                existingAnswer.ControlMeasures.Select(p => new ControlMeasureSelectedViewModel
                                {
                                    DocumentQuestion = new DocumentQuestionViewModel { Question = p },
                                    Selected = true
                                })) : new List<ControlMeasureSelectedViewModel>(),
                            HasImage = categoryQuestion.Image != null && categoryQuestion.Image.Length > 0,
                            Image = ImageSource.FromStream(() => new MemoryStream(categoryQuestion.Image)),
                            NotesButtonTitle = notesButtonTitle
                        });
                    }
                    else
                    {
                        // The same mapping for answers with no matching default question, built
                        // from the stored text only, with no image.
                        questions.Add(new QuestionAnswerViewModel
                        {
                            DocumentAnswerId = existingAnswer.DocumentAnswerId,
                            DocumentQuestion = new DocumentQuestionViewModel
                            {
                                Question = existingAnswer.HazardQuestion
                            },
                            Yes = existingAnswer.HazardAnswer.StartsWith("Yes"),
                            No = existingAnswer.HazardAnswer.StartsWith("No"),
                            NA = existingAnswer.HazardAnswer.StartsWith("NA"),
                            Notes = notes,
                            ControlMeasuresAvailable = showControlMeasures,
                            NotesAvailable = showNotes,
                            ControlMeasures = existingAnswer.ControlMeasures != null ? new List<ControlMeasureSelectedViewModel>(
                                existingAnswer.ControlMeasures.Select(p => new ControlMeasureSelectedViewModel
                                {
                                    DocumentQuestion = new DocumentQuestionViewModel { Question = p },
                                    Selected = true
                                })) : new List<ControlMeasureSelectedViewModel>(),
                            HasImage = false,
                            Image = null,
                            NotesButtonTitle = notesButtonTitle
                        });
                    }
                }
            }

            // load remaining deafult questions
            foreach (var remainingQuestion in categoryQuestions.Where(p => !questions.Any(q => q.DocumentQuestion.Question == p.Question)))
            {
                // Default questions added after the existing answers were stored get a fresh id
                // that is not persisted until Save. Their ControlMeasures and NotesButtonTitle are
                // left unset, and Save skips a null measure list.
                questions.Add(new QuestionAnswerViewModel
                {
                    DocumentAnswerId = Guid.NewGuid(),
                    DocumentQuestion = new DocumentQuestionViewModel
                    {
                        Question = remainingQuestion.Question
                    },
                    ControlMeasuresAvailable = showControlMeasures,
                    NotesAvailable = showNotes,
                    HasImage = remainingQuestion.Image != null && remainingQuestion.Image.Length > 0,
                    Image = ImageSource.FromStream(() => new MemoryStream(remainingQuestion.Image))
                });
            }

            // Checks QuestionCategory, which OnNavigatedTo sets before this call, rather than the
            // questionCategory argument.
            if(this.QuestionCategory == "PPE")
            {
                this.ShowAddPhoto = true;
                foreach(var question in questions)
                {
                    if(question.DocumentQuestion.Question == "Other")
                    {
                        // In PPE, only the question whose text is exactly "Other" gets
                        // NotesOverNA.
                        question.NotesOverNA = true;
                    }

                    // A width of 0 collapses the notes and control-measure column for PPE. Other
                    // categories get 15 star units.
                    question.NotesControlMeasuresColumnWidth = 0;
                }
            }
            else
            {
                this.ShowAddPhoto = false;

                foreach (var question in questions)
                {
                    question.NotesControlMeasuresColumnWidth = new GridLength(15, GridUnitType.Star);
                }
            }           

            // Sorting by question text mixes custom questions with default ones, whatever order
            // they were built in.
            this.Questions = new ObservableCollection<QuestionAnswerViewModel>(questions.OrderBy(p => p.DocumentQuestion.Question).ToList());

            IsBusy = false;
        }

        /// <summary>
        /// Replaces each question's control measures with the service's stored list, all marked
        /// selected. It queries one answer at a time, in list order.
        /// </summary>
        private async Task LoadQuestionControlMeasures()
        {
            IsBusy = true;

            foreach (var question in this.Questions)
            {
                List<ControlMeasure> controlMeasures = await _controlMeasureService.GetControlMeasuresByDailyRiskAssessmentDocumentAnswer(question.DocumentAnswerId);
                question.ControlMeasures = new List<ControlMeasureSelectedViewModel>(controlMeasures.Select(p => new ControlMeasureSelectedViewModel
                {
                    DocumentQuestion = new DocumentQuestionViewModel { Question = p.Value },
                    Selected = true
                }));
            }

            IsBusy = false;
        }
    }
}
