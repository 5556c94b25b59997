/*
 * Lets the user pick control measures for either a work activity hazard or a document answer.
 * OnNavigatedTo reads the context ids, builds the title, then loads the "Control Measures"
 * catalogue merged with any measures already chosen. The page keeps a master list,
 * AllControlMeasures, and a displayed FilteredControlMeasures that is rebuilt from it whenever the
 * search text changes. Taps toggle Selected on matching entries in both lists. Users can also type
 * new measures. AddCommand saves the selected ones through the control measure service and goes
 * back, passing the ids on.
 */
namespace VelneTia.Mobile.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Navigation;
    using VelneTia.Mobile.Models;
    using VelneTia.Mobile.Services;
    using VelneTia.ViewModels;

    public class ControlMeasuresPageViewModel : ViewModelBase
    {
        private readonly IDocumentQuestionService _documentQuestionService;
        private readonly IControlMeasureService _controlMeasureService;
        private readonly IDailyRiskAssessmentWorkActivityService _dailyRiskAssessmentWorkActivityService;

        private string _searchControlMeasures;
        /// <summary>
        /// Null until the first load finishes.
        /// </summary>
        private ObservableCollection<ControlMeasureSelectedViewModel> _filteredControlMeasures;
        private bool _showAddControlMeasureBox;
        private string _enteredControlMeasure;
        private bool _showAddNewControlMeasure;
        private string _controlMeasureTitle;

        public ControlMeasuresPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IDocumentQuestionService documentQuestionService,
            IControlMeasureService controlMeasureService,
            IDailyRiskAssessmentWorkActivityService dailyRiskAssessmentWorkActivityService)
            : base(navigationService, eventAggregator)
        {
            Title = "Control Measures";
            _documentQuestionService = documentQuestionService;
            _controlMeasureService = controlMeasureService;
            _dailyRiskAssessmentWorkActivityService = dailyRiskAssessmentWorkActivityService;

            this.ControlMeasureSelectedCommand = new DelegateCommand<object>(this.ControlMeasureSelected);
            this.AddCommand = new DelegateCommand(this.Add, this.CanExecute);
            this.NewControlMeasuresCommand = new DelegateCommand(this.AddControlMeasure, this.CanExecute);
            this.EnterControlMeasureCommand = new DelegateCommand(this.EnterControlMeasure, this.CanExecute);
        }

        public string SearchControlMeasures
        {
            get => this._searchControlMeasures;
            set => this.SetProperty(ref this._searchControlMeasures, value);
        }

         /// <summary>
         /// Master list that searches are rebuilt from. After a load or a filter,
         /// FilteredControlMeasures holds the same item objects, so a Selected change shows in
         /// both.
         /// </summary>
         private List<ControlMeasureSelectedViewModel> AllControlMeasures { get; set; } = new List<ControlMeasureSelectedViewModel>();

        public ObservableCollection<ControlMeasureSelectedViewModel> FilteredControlMeasures
        {
            get => this._filteredControlMeasures;
            set => this.SetProperty(ref this._filteredControlMeasures, value);
        }

        public DelegateCommand RefreshControlMeasuresCommand { get; }
        public DelegateCommand<object> ControlMeasureSelectedCommand { get; }

        /// <summary>
        /// ActivityId and DocumentAnswerId pick the save target and the title; ActivityId wins when
        /// both are set.
        /// </summary>
        private int? ActivityId { get; set; }
        
        private string HazardQuestion { get; set; }

        private Guid? DocumentAnswerId { get; set; }

        private string DocumentAnswer { get; set; }

        public bool ShowAddControlMeasureBox
        {
            get => _showAddControlMeasureBox;
            set => SetProperty(ref _showAddControlMeasureBox, value);
        }

        public string EnteredControlMeasure
        {
            get => _enteredControlMeasure;
            set => SetProperty(ref _enteredControlMeasure, value);
        }

        public bool ShowAddNewControlMeasure
        {
            get => _showAddNewControlMeasure;
            set => SetProperty(ref _showAddNewControlMeasure, value);
        }

        public string ControlMeasureTitle
        {
            get => _controlMeasureTitle;
            set => SetProperty(ref _controlMeasureTitle, value);
        }

        public DelegateCommand AddCommand { get; }
        public DelegateCommand NewControlMeasuresCommand { get; }
        public DelegateCommand EnterControlMeasureCommand { get; }

        /// <summary>
        /// Toggles the entry box and empties its text each time, so reopening the box starts blank.
        /// </summary>
        private void AddControlMeasure()
        {
            EnteredControlMeasure = string.Empty;
            ShowAddControlMeasureBox = !ShowAddControlMeasureBox;
        }

        /// <summary>
        /// Whitespace-only text adds nothing but still closes the box. A valid entry is added
        /// unselected and appended to the end of both lists as two separate objects with the same
        /// text. ControlMeasureSelected matches by text, so toggling still keeps the two in step.
        /// </summary>
        private void EnterControlMeasure()
        {
            if (!string.IsNullOrWhiteSpace(EnteredControlMeasure))
            {
                AllControlMeasures.Add(new ControlMeasureSelectedViewModel
                {
                    DocumentQuestion = new DocumentQuestionViewModel
                    {
                        Question = EnteredControlMeasure
                    }
                });

                FilteredControlMeasures.Add(new ControlMeasureSelectedViewModel
                {
                    DocumentQuestion = new DocumentQuestionViewModel
                    {
                        Question = EnteredControlMeasure
                    }
                });
            }

            EnteredControlMeasure = string.Empty;
            ShowAddControlMeasureBox = false;
        }

        /// <summary>
        /// Saves from AllControlMeasures, not the filtered list, so selections hidden by the
        /// current search still count. With neither id set nothing is saved, but the page still
        /// goes back.
        /// </summary>
        private async void Add()
        {
            IsBusy = true;

            // Each measure carries both context ids and the hazard question, with the question
            // text as its Value.
            var controlMeasures = AllControlMeasures.Where(p => p.Selected).Select(p => new ControlMeasure
            {
                DailyRiskAssessmentWorkActivityId = ActivityId,
                HazardQuestion = HazardQuestion,
                DailyRiskAssessmentDocumentAnswerId = DocumentAnswerId,
                Value = p.DocumentQuestion.Question
            }).ToList();

            if (ActivityId.HasValue)
            {
                await this._controlMeasureService.AddControlMeasuresByDailyRiskAssessmentWorkActivity(ActivityId.Value, HazardQuestion, controlMeasures);
            }
            else if (DocumentAnswerId.HasValue)
            {
                await this._controlMeasureService.AddControlMeasuresByDailyRiskAssessmentDocumentAnswer(DocumentAnswerId.Value, controlMeasures);
            }

            // The ids go back to the previous page, null for whichever one was not given.
            await _navigationService.GoBackAsync(new NavigationParameters
            {
                { "ActivityId", ActivityId },
                { "DocumentAnswerId", DocumentAnswerId }
            });

            this.IsBusy = false;
        }

        /// <summary>
        /// Without preselected measures, every catalogue question is wrapped unselected. Otherwise
        /// each preselected text becomes a selected entry, and catalogue questions with other texts
        /// are added unselected. The whole list is then sorted by text. Example: preselected
        /// "B","X" and catalogue "A","B" give A unselected, then B and X selected.
        /// </summary>
        private async Task LoadControlMeasures(List<string> selectedControlMeasures)
        {
            this.IsBusy = true;

            var questions = await this._documentQuestionService.GetDocumentQuestionsByCategoryName("Control Measures");

            List<ControlMeasureSelectedViewModel> allControlMeasures = new List<ControlMeasureSelectedViewModel>();

            if (selectedControlMeasures == null || !selectedControlMeasures.Any())
            {
                allControlMeasures = new List<ControlMeasureSelectedViewModel>(questions.Select(p => new ControlMeasureSelectedViewModel
                {
                    DocumentQuestion = p,
                    Selected = false
                }));
            }
            else
            {
                foreach (string controlMeasure in selectedControlMeasures)
                {
                    allControlMeasures.Add(new ControlMeasureSelectedViewModel
                    {
                        DocumentQuestion = new DocumentQuestionViewModel
                        {
                            Question = controlMeasure
                        },
                        Selected = true
                    });
                }

                // The text comparison is exact and case-sensitive, so a preselected "b" does not
                // suppress a catalogue "B". Duplicate preselected texts each stay in the list.
                foreach (var question in questions.Where(p => !allControlMeasures.Any(q => q.DocumentQuestion.Question == p.Question)))
                {
                    allControlMeasures.Add(new ControlMeasureSelectedViewModel
                    {
                        DocumentQuestion = new DocumentQuestionViewModel
                        {
                            Question = question.Question
                        },
                        Selected = false
                    });
                }
            }

            // Default string ordering, applied after the merge so preselected and catalogue
            // entries interleave.
            AllControlMeasures = new List<ControlMeasureSelectedViewModel>(allControlMeasures.OrderBy(p => p.DocumentQuestion.Question));

            // The displayed list is reset to all entries, even if search text is already set.
            FilteredControlMeasures = new ObservableCollection<ControlMeasureSelectedViewModel>(AllControlMeasures);

            this.IsBusy = false;
        }

        /// <summary>
        /// Matches by question text, not by object, and toggles the first match in each list: an
        /// entry already selected is cleared, otherwise it is set.
        /// </summary>
        private void ControlMeasureSelected(object item)
        {
            if (!(item is ControlMeasureSelectedViewModel controlMeasure) || !CanExecute())
            {
                return;
            }

            this.IsBusy = true;

            if (FilteredControlMeasures != null)
            {
                var selectedControlMeasure =
                    FilteredControlMeasures.FirstOrDefault(p => p.DocumentQuestion.Question == controlMeasure.DocumentQuestion.Question);

                var allControlMeasure = AllControlMeasures.FirstOrDefault(
                    p => p.DocumentQuestion.Question == selectedControlMeasure.DocumentQuestion.Question);

                if (selectedControlMeasure.Selected)
                {
                    selectedControlMeasure.Selected = false;

                    if (allControlMeasure != null)
                    {
                        allControlMeasure.Selected = false;
                    }
                }
                else
                {
                    selectedControlMeasure.Selected = true;
                    if (allControlMeasure != null)
                    {
                        allControlMeasure.Selected = true;
                    }
                }
            }

            this.IsBusy = false;
        }

        /// <summary>
        /// Missing parameters leave their defaults: null ids and texts, and false for
        /// ShowAddNewControlMeasure. The title is built before the list loads because it reads
        /// ActivityId and the other context values set just above.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            parameters.TryGetValue("ActivityId", out int? activityId);
            parameters.TryGetValue("HazardQuestion", out string hazardQuestion);
            parameters.TryGetValue("DocumentAnswerId", out Guid? documentAnswerId);
            parameters.TryGetValue("ShowAddNewControlMeasure", out bool showAddNewControlMeasure);
            parameters.TryGetValue("DocumentAnswer", out string documentAnswer);

            ActivityId = activityId;
            DocumentAnswerId = documentAnswerId;
            ShowAddNewControlMeasure = showAddNewControlMeasure;
            HazardQuestion = hazardQuestion;
            DocumentAnswer = documentAnswer;

            await this.InitialiseTitle();

            parameters.TryGetValue("ControlMeasures", out List<string> selectedControlMeasures);

            await this.LoadControlMeasures(selectedControlMeasures);
        }

        /// <summary>
        /// Each part ends with a line break from AppendLine. With neither id set, the title is
        /// empty.
        /// </summary>
        private async Task InitialiseTitle()
        {
            StringBuilder titleBuilder = new StringBuilder();

            if (ActivityId.HasValue)
            {
                var activity = await this._dailyRiskAssessmentWorkActivityService.GetDailyRiskAssessmentWorkActivity(ActivityId.Value);
                // An activity that isn't found gives an empty name after the label.
                titleBuilder.AppendLine($"Activity: {activity?.Name}");
                titleBuilder.AppendLine($"Hazard: {HazardQuestion}");
            }
            else if (DocumentAnswerId.HasValue)
            {
                titleBuilder.AppendLine($"Question: {DocumentAnswer}");
            }

            ControlMeasureTitle = titleBuilder.ToString();
        }

        /// <summary>
        /// SetProperty raises the change only when the text really differs, so the filter reruns on
        /// each actual edit of the search text.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == "SearchControlMeasures")
            {
                FilterControlMeasures();
            }
        }

        /// <summary>
        /// Case is ignored by lower-casing both sides, so "scaff" matches "Scaffold check". An
        /// empty or whitespace search shows every entry. Each run rebuilds from the master list, so
        /// typed-in measures are included.
        /// </summary>
        private void FilterControlMeasures()
        {
            if (string.IsNullOrWhiteSpace(SearchControlMeasures))
            {
                FilteredControlMeasures =
                    new ObservableCollection<ControlMeasureSelectedViewModel>(AllControlMeasures);
                return;
            }

            FilteredControlMeasures = new ObservableCollection<ControlMeasureSelectedViewModel>(AllControlMeasures.Where(p =>
                p.DocumentQuestion.Question.ToLower().Contains(SearchControlMeasures.ToLower())));
        }
    }
}
