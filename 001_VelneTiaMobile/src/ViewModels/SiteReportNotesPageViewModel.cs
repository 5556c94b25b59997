/*
 * Lists the notes of one site report and sends the user to the "SiteReportNote" editor to add or
 * open a note. OnNavigatedTo takes the report from the "SiteReport" parameter only on the first
 * arrival, then reloads the notes on every arrival, so changes saved in the editor appear on
 * return. Add passes only the report, while selecting a note passes the report and the chosen
 * note. Delete asks for confirmation, removes the note through the service and reloads the list.
 */
using System.Collections.Generic;
using VelneTia.Mobile.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Services;
using Prism.Services;

namespace VelneTia.Mobile.ViewModels
{
    public class SiteReportNotesPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Used by LoadNotes, Add and LoadNote. It is null until the first navigation supplies it.
        /// </summary>
        private SiteReport _siteReport;
        private bool _published;
        /// <summary>
        /// Replaced as a whole on each load, not changed in place.
        /// </summary>
        private List<SiteReportNote> _notes;

        private ISiteReportService _siteReportService { get; }
        private IPageDialogService _pageDialogService { get; }

        public bool Published
        {
            get { return _published; }
            set { SetProperty(ref _published, value); }
        }
        public List<SiteReportNote> Notes
        {
            get { return _notes; }
            set { SetProperty(ref _notes, value); }
        }

        public DelegateCommand RefreshNotesCommand { get; }
        public DelegateCommand<object> NoteSelectedCommand { get; }
        public DelegateCommand AddCommand { get; }
        public DelegateCommand<object> DeleteNoteCommand { get; }

        public SiteReportNotesPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, ISiteReportService siteReportService, IPageDialogService pageDialogService) 
            : base(navigationService, eventAggregator)
        {
            Title = "Notes";
            _siteReportService = siteReportService;
            _pageDialogService = pageDialogService;

            RefreshNotesCommand = new DelegateCommand(RefreshNotes, CanExecute);
            NoteSelectedCommand = new DelegateCommand<object>(NoteSelected);
            AddCommand = new DelegateCommand(Add, CanExecute);
            DeleteNoteCommand = new DelegateCommand<object>(DeleteNote);
        }

        /// <summary>
        /// Confirms with the user, deletes through the service, then reloads the list. Answering
        /// "No" leaves everything unchanged.
        /// </summary>
        private async void DeleteNote(object item)
        {
            var note = item as SiteReportNote;

            if (note == null || CanExecute() == false)
            {
                return;
            }

            if (await _pageDialogService.DisplayAlertAsync("Delete", "Are you sure you wish to delete this note?", "Yes", "No") == false)
            {
                return;
            }

            IsBusy = true;
            // The list holds SiteReportNote models directly, so the selected item is passed to the
            // service with no lookup.
            await _siteReportService.DeleteSiteReportNote(note);
            await LoadNotes();
            IsBusy = false;
        }

        private async void RefreshNotes()
        {
            await LoadNotes();
        }

        /// <summary>
        /// Only the report is passed, so the editor finds no "Note" and starts a new one.
        /// </summary>
        private async void Add()
        {
            IsBusy = true;

            var navigationParameters = new NavigationParameters
            {
                {     "SiteReport", _siteReport}
            };

            await _navigationService.NavigateAsync("SiteReportNote", navigationParameters);

            IsBusy = false;
        }

        private async System.Threading.Tasks.Task LoadNotes()
        {
            IsBusy = true;

            // Reads the notes stored under the report's LocalId and replaces the whole list.
            Notes = await _siteReportService.GetSiteReportNotes(_siteReport.LocalId);

            IsBusy = false;
        }

        private async void NoteSelected(object item)
        {
            var note = item as SiteReportNote;

            if (note == null || CanExecute() == false)
            {
                return;
            }

            IsBusy = true;

            await LoadNote(note);

            IsBusy = false;
        }

        private async System.Threading.Tasks.Task LoadNote(SiteReportNote note)
        {
            var navigationParameters = new NavigationParameters
                {
                    {     "SiteReport", _siteReport},
                    {      "Note", note}
                };

            await _navigationService.NavigateAsync("SiteReportNote", navigationParameters);
        }

        public async override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            IsBusy = true;

            // The report is kept from the first arrival. Later returns reuse it and only reload
            // the notes.
            if (_siteReport == null)
            {
                if (parameters.TryGetValue("SiteReport", out SiteReport report) == false)
                {
                    return;
                }

                _siteReport = report;
                // The editor reads the same report.Complete value, so read-only mode matches
                // across both pages.
                Published = report.Complete;

                if (Published)
                {
                    Title = "Notes (Readonly)";
                }
            }

            await LoadNotes();

            IsBusy = false;
        }
    }
}
