/*
 * Lets the user pick which hazards apply to one daily risk assessment and tick the controls under
 * each, then writes those choices back as answer rows. Loading starts once the assessment id
 * arrives with navigation: hazard definitions become row models, and saved answers whose key
 * matches a row restore its selection and ticks. The toggle commands change the row models in
 * memory only, and SetHazardTitles refreshes titles and HasControls after loading and when the
 * controls panel is closed. Save writes rows for chosen hazards, deletes saved rows for unchosen
 * ones, then navigates back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;

namespace VelneTia.Mobile.ViewModels
{
    public class ApplicableHazardsPageViewModel : ViewModelBase
    {
        List<ApplicableHazardViewModel> _applicableHazards;
        bool _showHazardsSection;
        double _mainScreenOpacity;
        ApplicableHazardViewModel _currentApplicableHazard;

        IDocumentQuestionService _documentQuestionService { get; }
        IDailyRiskAssessmentDocumentAnswerService _dailyRiskAssessmentDocumentAnswerService { get; }

        public List<ApplicableHazardViewModel> ApplicableHazards 
        {
            get => _applicableHazards;
            set => SetProperty(ref _applicableHazards, value);
        }

        public bool ShowHazardsSection 
        {
            get => _showHazardsSection;
            set => SetProperty(ref _showHazardsSection, value);
        }

        public double MainScreenOpacity 
        {
            get => _mainScreenOpacity;
            set => SetProperty(ref _mainScreenOpacity, value);
        }

        public ApplicableHazardViewModel CurrentApplicableHazard 
        {
            get => _currentApplicableHazard;
            set => SetProperty(ref _currentApplicableHazard, value);
        }

        public DelegateCommand RefreshApplicableHazardsCommand { get; }
        public DelegateCommand<object> ApplicableHazardSelectedCommand { get; }
        public DelegateCommand<object> ShowHazardsCommand { get; }
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand<object> HazardSelectedCommand { get; }
        /// <summary>
        /// Set from the navigation parameter before loading; every answer row that is read or
        /// written is scoped to this id.
        /// </summary>
        public int DailyRiskAssessmentId { get; set; }

        public ApplicableHazardsPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IDocumentQuestionService documentQuestionService,
            IDailyRiskAssessmentDocumentAnswerService dailyRiskAssessmentDocumentAnswerService)
            :base(navigationService, eventAggregator)
        {
            Title = "Applicable Hazards";
            _documentQuestionService = documentQuestionService;
            _dailyRiskAssessmentDocumentAnswerService = dailyRiskAssessmentDocumentAnswerService;
            // Refresh, Save and Back gate on CanExecute through the command itself, while the
            // object-taking commands are built without it and check CanExecute inside their
            // handlers.
            RefreshApplicableHazardsCommand = new DelegateCommand(RefreshApplicableHazards, CanExecute);
            ApplicableHazardSelectedCommand = new DelegateCommand<object>(ApplicableHazardSelected);
            ShowHazardsCommand = new DelegateCommand<object>(ShowHazards);
            SaveCommand = new DelegateCommand(Save, CanExecute);
            BackCommand = new DelegateCommand(Back, CanExecute);
            HazardSelectedCommand = new DelegateCommand<object>(HazardSelected);
        }

        /// <summary>
        /// Flips one control's tick. The hazard's title count is not updated here; it is recounted
        /// when Back closes the panel.
        /// </summary>
        void HazardSelected(object item)
        {
            if (item is DocumentQuestionSelectedViewModel question == false || !CanExecute()) return;

            IsBusy = true;

            question.Selected = !question.Selected;

            IsBusy = false;
        }

        /// <summary>
        /// Walks every hazard row and awaits each service call in turn. A chosen hazard writes a
        /// main row with no question, then one row per control answered "Yes" or "No", reusing the
        /// loaded DocumentAnswerId or a fresh Guid when none was loaded. As async void, the command
        /// returns at the first await.
        /// </summary>
        async void Save()
        {
            IsBusy = true;
            
            foreach (var applicableHazard in ApplicableHazards)
            {
                if (applicableHazard.Selected)
                {
                    await _dailyRiskAssessmentDocumentAnswerService.UpdateDailyRiskAssessmentDocumentAnswer(new DailyRiskAssessmentDocumentAnswer
                    {
                        DocumentAnswerId = applicableHazard.DocumentAnswerId ?? System.Guid.NewGuid(),
                        Key = applicableHazard.Key,
                        DailyRiskAssessmentId = DailyRiskAssessmentId
                    });

                    if (applicableHazard.DocumentQuestions != null)
                    {
                        foreach (var applicableHazardAnswer in applicableHazard.DocumentQuestions)
                        {
                            await _dailyRiskAssessmentDocumentAnswerService.UpdateDailyRiskAssessmentDocumentAnswer(new DailyRiskAssessmentDocumentAnswer
                            {
                                DocumentAnswerId = applicableHazardAnswer.DocumentAnswerId ?? System.Guid.NewGuid(),
                                Key = applicableHazard.Key,
                                DailyRiskAssessmentId = DailyRiskAssessmentId,
                                HazardQuestion = applicableHazardAnswer.Name,
                                HazardAnswer = applicableHazardAnswer.Selected ? "Yes" : "No"
                            });
                        }
                    }
                }
                else
                {
                    // Only hazards that had a saved main row on load need clearing; an unchosen
                    // hazard that was never saved writes nothing.
                    if (applicableHazard.DocumentAnswerId.HasValue)
                    {
                        var answerIdsToDelete = new List<System.Guid?>();
                        answerIdsToDelete.Add(applicableHazard.DocumentAnswerId);
                        if (applicableHazard.DocumentQuestions != null)
                        {
                            // Removes the main row and every saved control row that belongs to
                            // the hazard; a control added since the last save has no row.
                            answerIdsToDelete.AddRange(applicableHazard.DocumentQuestions.Where(p => p.DocumentAnswerId.HasValue).Select(p => p.DocumentAnswerId));
                        }

                        foreach (var documentAnswerId in answerIdsToDelete)
                        {
                            await _dailyRiskAssessmentDocumentAnswerService.DeleteDailyRiskAssessmentDocumentAnswerByDocumentAnswerId(documentAnswerId.Value);
                        }
                    }
                }
            }

            // Navigation back happens only after every write and delete has been awaited.
            await _navigationService.GoBackAsync();

            IsBusy = false;
        }

        /// <summary>
        /// Toggles the controls panel rather than leaving the page: with the panel shown the main
        /// screen dims to 0.4 opacity, otherwise it returns to 1.0. Clearing the current hazard and
        /// recounting titles picks up any ticks made while the panel was open.
        /// </summary>
        void Back()
        {
            IsBusy = true;
            ShowHazardsSection = !ShowHazardsSection;
            MainScreenOpacity = ShowHazardsSection ? 0.4 : 1.0;
            CurrentApplicableHazard = null;
            SetHazardTitles();
            IsBusy = false;
        }

        /// <summary>
        /// Recounts titles for chosen hazards only; unchosen rows keep whatever title they had.
        /// Example: 3 controls with 2 ticked give "Controls (2)" and HasControls true. With
        /// DocumentQuestions null the count is null, so the title reads "Controls ()" and null &gt;
        /// 0 is false.
        /// </summary>
        void SetHazardTitles()
        {
            foreach (var applicableHazard in ApplicableHazards)
            {
                if (applicableHazard.Selected)
                {
                    var selectedControlCount = applicableHazard.DocumentQuestions?.Count(p => p.Selected);
                    applicableHazard.HazardsTitle = $"Controls ({selectedControlCount})";
                    applicableHazard.HasControls = selectedControlCount > 0;
                }
            }
        }

        /// <summary>
        /// Opens or closes the panel for the tapped hazard; unlike Back it makes that hazard
        /// current and does not recount titles.
        /// </summary>
        void ShowHazards(object item)
        {
            if (item is ApplicableHazardViewModel applicableHazard == false || !CanExecute()) return;

            IsBusy = true;
            ShowHazardsSection = !ShowHazardsSection;
            MainScreenOpacity = ShowHazardsSection ? 0.4 : 1.0;
            CurrentApplicableHazard = applicableHazard;
            IsBusy = false;
        }

        /// <summary>
        /// Async void wrapper so the parameterless command can start the awaited load.
        /// </summary>
        async void RefreshApplicableHazards()
        {
            await LoadApplicableHazards();
        }

        /// <summary>
        /// Builds fresh row models on every call, so any unsaved ticks are replaced by the saved
        /// state.
        /// </summary>
        async Task LoadApplicableHazards()
        {
            IsBusy = true;
            var applicableHazards = await _documentQuestionService.GetApplicableHazards();

            List<ApplicableHazardViewModel> displayApplicableHazards = new List<ApplicableHazardViewModel>();

            if (applicableHazards != null)
            {
                displayApplicableHazards = applicableHazards.Select(p =>
                {
                    // Key keeps the full definition name, which saved rows are matched on; Name
                    // drops the first 19 characters when the name is longer than that. Example: a
                    // 25-character name shows its last 6 characters, while a 19-character name is
                    // shown whole.
                    return new ApplicableHazardViewModel()
                    {
                        Key = p.Name,
                        Name = p.Name.Length > 19 ? p.Name.Substring(19) : p.Name,
                        DocumentQuestions = p.DocumentQuestions.Select(q =>
                        {
                            return new DocumentQuestionSelectedViewModel()
                            {
                                Name = q.Question
                            };
                        }).ToList()
                    };
                }).ToList();
            }

            var dailyRiskAssessmentDocumentAnswers = await _dailyRiskAssessmentDocumentAnswerService.GetDailyRiskAssessmentDocumentAnswersByDailyRiskAssessmentId(DailyRiskAssessmentId);

            // Only answer rows whose key starts with "Applicable Hazard" belong to this page;
            // other answers of the same assessment are ignored.
            dailyRiskAssessmentDocumentAnswers = dailyRiskAssessmentDocumentAnswers.Where(p => p.Key.StartsWith("Applicable Hazard")).ToList();
            if (dailyRiskAssessmentDocumentAnswers != null && dailyRiskAssessmentDocumentAnswers.Any())
            {
                foreach (var applicableHazard in displayApplicableHazards)
                {
                    var matchedHazards = dailyRiskAssessmentDocumentAnswers.Where(p => p.Key == applicableHazard.Key);
                    if (matchedHazards != null)
                    {
                        // Among one hazard's rows, the row with a blank HazardQuestion is the main
                        // row that Save writes, and the rest are control answers identified by
                        // their question text.
                        var mainHazard = matchedHazards.FirstOrDefault(p => string.IsNullOrWhiteSpace(p.HazardQuestion));
                        var mainHazardQuestions = matchedHazards.Where(p => !string.IsNullOrWhiteSpace(p.HazardQuestion));
                        // Controls are restored only when the main row exists, so control rows
                        // without a main row are not shown as ticked.
                        if (mainHazard != null)
                        {
                            applicableHazard.DocumentAnswerId = mainHazard.DocumentAnswerId;
                            applicableHazard.Selected = true;
                            applicableHazard.ShowHazardsVisible = true;

                            foreach (var applicableHazardAnswer in applicableHazard.DocumentQuestions)
                            {
                                // A control is matched to its saved answer by exact question text;
                                // a control with no saved row keeps DocumentAnswerId null and
                                // stays unticked.
                                var displayAnswer = mainHazardQuestions.FirstOrDefault(p => p.HazardQuestion == applicableHazardAnswer.Name);
                                if (displayAnswer != null)
                                {
                                    applicableHazardAnswer.DocumentAnswerId = displayAnswer.DocumentAnswerId;
                                    // Any answer starting with "Yes" counts as ticked; Save itself
                                    // writes only "Yes" or "No".
                                    applicableHazardAnswer.Selected = displayAnswer.HazardAnswer.StartsWith("Yes");
                                    if (applicableHazardAnswer.Selected)
                                    {
                                        applicableHazard.HasControls = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Sorting uses the shortened display Name, not the Key.
            ApplicableHazards = new List<ApplicableHazardViewModel>(displayApplicableHazards.OrderBy(p => p.Name));
            
            SetHazardTitles();
            IsBusy = false;
        }

        /// <summary>
        /// Flips whether a hazard applies and shows its controls button only while it is chosen.
        /// Unchoosing clears HasControls but leaves the control ticks, so choosing it again shows
        /// the same count. HasControls becomes true when at least one control is ticked; otherwise
        /// it keeps its current value.
        /// </summary>
        void ApplicableHazardSelected(object item)
        {
            if (item is ApplicableHazardViewModel applicableHazard == false || !CanExecute()) return;
            
            IsBusy = true;
            applicableHazard.Selected = !applicableHazard.Selected;
            applicableHazard.ShowHazardsVisible = applicableHazard.Selected;

            if (applicableHazard.Selected)
            {
                var selectedControlCount = applicableHazard.DocumentQuestions?.Count(p => p.Selected);
                applicableHazard.HazardsTitle = $"Controls ({selectedControlCount})";

                if (selectedControlCount > 0)
                {
                    applicableHazard.HasControls = true;
                }
            }
            else
            {
                applicableHazard.HasControls = false;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Opacity starts at full so the page is not dimmed. Without an int "DailyRiskAssessmentId"
        /// parameter nothing is loaded and ApplicableHazards keeps its previous value.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            MainScreenOpacity = 1.0;

            if (!parameters.TryGetValue("DailyRiskAssessmentId", out int dailyRiskAssessmentId)) return;

            DailyRiskAssessmentId = dailyRiskAssessmentId;
            await LoadApplicableHazards();
        }
    }
}
