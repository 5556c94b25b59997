/*
 * Acts as the hub page for one site report. It shows the report's name, opens section pages with
 * the report as a parameter, and guards submission. OnNavigatedTo clears the shared
 * App.LastTapped, stores the report and sets Published from report.Complete. Submit ignores repeat
 * taps within ten seconds or while busy, and requires at least one saved answer or note. It then
 * opens "SiteReportSubmit".
 */
using VelneTia.Mobile.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System;
using VelneTia.Mobile.Services;
using Prism.Services;

namespace VelneTia.Mobile.ViewModels
{
    public class SiteReportPageViewModel : ViewModelBase
    {
        private SiteReport _siteReport;
        private bool _published;
        private ISiteReportService _siteReportService { get; }
        private IPageDialogService _pageDialogService { get; }
        private ISiteReportActivityService _siteReportActivityService { get; }

        public bool Published
        {
            get { return _published; }
            set { SetProperty(ref _published, value); }
        }

        public DelegateCommand<string> SectionSelectedCommand { get; }
        public DelegateCommand SubmitCommand { get; }

        public SiteReportPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService pageDialogService, ISiteReportService siteReportService) 
            : base(navigationService, eventAggregator)
        {
            _pageDialogService = pageDialogService;
            _siteReportService = siteReportService;

            // The command parameter is used as the navigation target name, so each bound value
            // must be a page name registered with Prism.
            SectionSelectedCommand = new DelegateCommand<String>(SectionSelected);
            SubmitCommand = new DelegateCommand(Submit);
        }

        private async void SectionSelected(string section)
        {
            IsBusy = true;

            var navigationParameters = new NavigationParameters
            {
                {"SiteReport", _siteReport}
            };

            await _navigationService.NavigateAsync(section, navigationParameters);

            IsBusy = false;
        }

        private async void Submit()
        {
            // Example: if the last tap was at 12:00:00, a tap at 12:00:07 returns here because
            // 12:00:10 is later than now. A tap at 12:00:11 goes on.
            if (App.LastTapped.HasValue)
            {
                if (App.LastTapped.Value.AddSeconds(10) > DateTime.Now)
                {
                    return;
                }
            }

            if (IsBusy)
            {
                return;
            }

            // The time is recorded before any awaited work, so taps made while the answers and
            // notes load are turned away.
            App.LastTapped = DateTime.Now;

            IsBusy = true;

            var answers = await _siteReportService.GetSiteReportQuestionAnswers(_siteReport.LocalId);
            var notes = await _siteReportService.GetSiteReportNotes(_siteReport.LocalId);

            // One answer or one note is enough to continue. Only a report with neither is stopped
            // with an alert.
            if(answers.Count == 0 && notes.Count == 0)
            {
                await _pageDialogService.DisplayAlertAsync("Incomplete", "Site Report has not been completed", "Ok");
                // IsBusy is cleared before this early return so that a later tap is not blocked by
                // the busy check.
                IsBusy = false;
                return;
            }

            var navigationParameters = new NavigationParameters
            {
                {"SiteReport", _siteReport }
            };

            await _navigationService.NavigateAsync("SiteReportSubmit", navigationParameters);
            IsBusy = false;
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Clearing the timestamp on each arrival lets the first Submit tap after returning
            // here go through at once.
            App.LastTapped = null;

            if (parameters.TryGetValue("SiteReport", out SiteReport report) == false)
            {
                return;
            }

            _siteReport = report;
            // Complete marks the report as read-only, and the title shows this with a "(Readonly)"
            // suffix.
            Published = report.Complete;

            if (Published)
            {
                Title = report.Name + " (Readonly)";
            }
            else
            {
                Title = report.Name;
            }
        }
    }
}
