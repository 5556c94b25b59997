/*
 * Lets the user tick hazards for one activity and save them. OnNavigatedTo reads the activity id
 * and any hazard texts already chosen. LoadHazards merges those texts with the questions of the
 * "Activity Hazards" category into AllHazards, sorted by question text. FilteredHazards is the
 * visible list: either all of AllHazards or the part matching SearchHazards, rebuilt whenever that
 * property changes. It holds the same item objects, so ticks made while a search is active survive
 * a new search. Add turns every ticked item in AllHazards, not only the visible ones, into a
 * Hazard, saves the list through the hazard service, then goes back with the activity id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using VelneTia.ViewModels;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace VelneTia.Mobile.ViewModels
{
    public class AddHazardsPageViewModel : ViewModelBase
    {

        #region Fields
        string _searchHazards;
        private ObservableCollection<HazardSelectedViewModel> _filteredHazards;
        #endregion

        private IDocumentQuestionService _documentQuestionService { get; }
        private IHazardService _hazardService { get; }

        /// <summary>
        /// Master list of every hazard row on the page; searching never shrinks it, and Add reads
        /// the ticks from it.
        /// </summary>
        private List<HazardSelectedViewModel> AllHazards { get; set; } = new List<HazardSelectedViewModel>();

        #region Properties
        public string SearchHazards
        {
            get => _searchHazards;
            set => SetProperty(ref _searchHazards, value);
        }

        public ObservableCollection<HazardSelectedViewModel> FilteredHazards
        {
            get => _filteredHazards;
            set => SetProperty(ref _filteredHazards, value);
        }

        /// <summary>
        /// Taken from the "ActivityId" navigation parameter; stays 0 when the parameter is missing,
        /// because the out value of a failed TryGetValue is the default.
        /// </summary>
        private int ActivityId { get; set; }
        #endregion

        #region Commands
        public DelegateCommand RefreshHazardsCommand { get; }
        public DelegateCommand<object> HazardSelectedCommand { get; }
        public DelegateCommand AddCommand { get; }

        #endregion
        public AddHazardsPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IDocumentQuestionService documentQuestionService,
            IHazardService hazardService) 
        : base(navigationService, eventAggregator)
        {
            Title = "Hazards";

            _documentQuestionService = documentQuestionService;
            _hazardService = hazardService;

            HazardSelectedCommand = new DelegateCommand<object>(HazardSelected);
            AddCommand = new DelegateCommand(Add, CanExecute);
        }

        private async void Add()
        {
            IsBusy = true;
            try
            {
                // Each ticked item becomes a Hazard carrying only the activity id and the question
                // text; unticked items are dropped, so an empty list is sent when nothing is
                // ticked.
                var checkedHazards = AllHazards.Where(p => p.Selected).Select(p => new Hazard(){ ActivityId = this.ActivityId, HazardQuestion = p.DocumentQuestion.Question }).ToList();
                await _hazardService.AddHazardsByActivity(ActivityId, checkedHazards);
                var parameters = new NavigationParameters();
                parameters.Add("ActivityId", ActivityId);
                await _navigationService.GoBackAsync(parameters);
            }
            catch (Exception ex)
            {
                // A failed save keeps the page open, with the error shown.
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
            // Reached after both a successful save and a caught failure, so the busy flag is
            // cleared either way.
            IsBusy = false;
        }

        private async Task LoadHazards(List<string> selectedHazards)
        {
            IsBusy = true;
            var documentQuestions = await _documentQuestionService.GetDocumentQuestionsByCategoryName("Activity Hazards");

            var allHazards = new List<HazardSelectedViewModel>();
            // With no earlier selection every category question is shown unticked.
            if(selectedHazards == null || !selectedHazards.Any())
            {
                allHazards = new List<HazardSelectedViewModel>(documentQuestions.Select(p => new HazardSelectedViewModel(){ DocumentQuestion = p, Selected = false}));
            } else
            {
                // Previously chosen texts come first and are ticked even if they no longer appear
                // among the category questions; a text repeated in the list gives repeated rows.
                foreach(var selectedHazard in selectedHazards)
                {
                    allHazards.Add(new HazardSelectedViewModel(){ DocumentQuestion = new DocumentQuestionViewModel(){ Question = selectedHazard }, Selected = true});
                }

                // The Where is evaluated lazily while allHazards grows, so a question whose text
                // matches a ticked entry or an already added question is skipped. Example:
                // selected ["Noise"] and questions ["Dust", "Noise"] give Noise ticked and Dust
                // unticked.
                foreach(var documentQuestion in documentQuestions.Where( p => !allHazards.Any( q => q.DocumentQuestion.Question == p.Question))){
                    allHazards.Add(new HazardSelectedViewModel(){ DocumentQuestion = new DocumentQuestionViewModel(){ Question = documentQuestion.Question }, Selected = false});
                }
            }

            // Sort them alphabetical
            AllHazards = new List<HazardSelectedViewModel>(allHazards.OrderBy(p => p.DocumentQuestion.Question));
            // Replaces any earlier search result, so the full list is visible after each load.
            FilteredHazards = new ObservableCollection<HazardSelectedViewModel>(AllHazards);
            IsBusy = false;
        }

        
        /// <summary>
        /// Toggles the tick on the tapped row, found by question text, so with repeated texts the
        /// first match is toggled. Items that are not hazard rows are ignored, as are taps the base
        /// class's CanExecute guard refuses.
        /// </summary>
        private void HazardSelected(object item)
        {
            var hazard = item as HazardSelectedViewModel;
            if (hazard is null || !CanExecute())
                return;
            IsBusy = true;

            if (FilteredHazards != null)
            {
                var selectedHazard = FilteredHazards.FirstOrDefault(p => p.DocumentQuestion.Question == hazard.DocumentQuestion.Question);
                // Usually the same object as selectedHazard, since FilteredHazards is built from
                // AllHazards' items; setting both keeps the master list in step if they ever
                // differ.
                var allHazard = AllHazards.FirstOrDefault(p => p.DocumentQuestion.Question == selectedHazard.DocumentQuestion.Question);
                if(selectedHazard.Selected)
                {
                    selectedHazard.Selected = false;
                    if(allHazard != null)
                    {
                        allHazard.Selected = false;
                    }
                } else
                {
                    selectedHazard.Selected = true;
                    if(allHazard != null)
                    {
                        allHazard.Selected = true;
                    }
                }
            }

            IsBusy = false;
        }
    
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            parameters.TryGetValue("ActivityId", out int activityId);
            ActivityId = activityId;
            // Optional texts of hazards already chosen; when the parameter is absent this is null,
            // and LoadHazards treats it like an empty list.
            parameters.TryGetValue("Hazards", out List<string> selectedHazards);
            
            await LoadHazards(selectedHazards);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            switch(args.PropertyName)
            {
                // Only the search text triggers filtering; setting FilteredHazards raises its own
                // change but matches no case here, so there is no loop.
                case "SearchHazards":
                    FilterHazards();
                    break;
            }
        }

        private void FilterHazards()
        {
            // Empty or whitespace-only text shows the whole list again.
            if(string.IsNullOrWhiteSpace(SearchHazards))
            {
                FilteredHazards = new ObservableCollection<HazardSelectedViewModel>(AllHazards);
                return;
            }
            
            // Case-insensitive substring match: "fall" keeps "Falling objects" but drops "Slips".
            FilteredHazards = new ObservableCollection<HazardSelectedViewModel>(AllHazards.Where(p => p.DocumentQuestion.Question.ToLower().Contains(SearchHazards.ToLower())));
        }
    }
}
