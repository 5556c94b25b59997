/*
 * Hub screen for one daily risk assessment: it takes the assessment's local id on arrival and
 * turns taps on its sections into navigation, passing that id on as "DailyRiskAssessmentId". Part
 * A, Part B and the signatures section open only when the assessment has a site and at least one
 * work activity. Otherwise an alert is shown and the user is sent to site details instead.
 * OnNavigatedTo must set the id before any tap, because every check and navigation uses it.
 */
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace VelneTia.Mobile.ViewModels;

public class DailyRiskAssessmentPageViewModel : ViewModelBase
{
    private IDailyRiskAssessmentInstanceService _dailyRiskAssessmentInstanceService { get; }

    private IWorkActivityService _workActivityService { get; }

    private IPageDialogService _pageDialogService { get; }

    /// <summary>
    /// Set from the "LocalId" parameter and zero until then.
    /// </summary>
    private int DailyRiskAssessmentId { get; set; }

    /// <summary>
    /// Holds ValidateCompletion's result from arrival, checked without an alert, so true here means
    /// the site or activities are missing.
    /// </summary>
    private bool SiteAndActivitiesCompleted { get; set; }

	public ICommand TapCommand { get; set; }

	public DailyRiskAssessmentPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IAuthenticationService authenticationService, IWorkActivityService workActivityService, IDailyRiskAssessmentInstanceService dailyRiskAssessmentInstanceService, IPageDialogService pageDialogService)
		: base(navigationService, eventAggregator)
	{
		_dailyRiskAssessmentInstanceService = dailyRiskAssessmentInstanceService;
		_workActivityService = workActivityService;
		_pageDialogService = pageDialogService;
		TapCommand = new Xamarin.Forms.Command(OnTapped);
	}

	/// <summary>
	/// The command parameter is a section string, and unknown values do nothing. ValidateCompletion
	/// returns true when the assessment is incomplete, so a false result opens the section page and
	/// a true result redirects to SiteDetails after the alert.
	/// </summary>
	private async void OnTapped(object section)
	{
		NavigationParameters navParams = new NavigationParameters();
		navParams.Add("DailyRiskAssessmentId", DailyRiskAssessmentId);
		if ((string)section == "SiteDetails")
		{
			await _navigationService.NavigateAsync("SiteDetails", navParams);
		}
		else if ((string)section == "A")
		{
			if (!(await ValidateCompletion(toast: true)))
			{
				await _navigationService.NavigateAsync("DailyRiskAssessmentPartA", navParams);
			}
			else
			{
				await _navigationService.NavigateAsync("SiteDetails", navParams);
			}
		}
		else if ((string)section == "B")
		{
			if (!(await ValidateCompletion(toast: true)))
			{
				await _navigationService.NavigateAsync("DailyRiskAssessmentPartB", navParams);
			}
			else
			{
				await _navigationService.NavigateAsync("SiteDetails", navParams);
			}
		}
		else if ((string)section == "Sig")
		{
			if (!(await ValidateCompletion(toast: true)))
			{
				await _navigationService.NavigateAsync("Signatures", navParams);
			}
			else
			{
				await _navigationService.NavigateAsync("SiteDetails", navParams);
			}
		}
	}

	public override async void OnNavigatedTo(NavigationParameters parameters)
	{
		base.OnNavigatedTo(parameters);
		// Without "LocalId" the id keeps its old value and no check runs.
		if (!parameters.TryGetValue<int>("LocalId", out var localId))
		{
			return;
		}
		DailyRiskAssessmentId = localId;
		SiteAndActivitiesCompleted = await ValidateCompletion(toast: false);
	}

	/// <summary>
	/// Returns true on failure: it returns false only when the loaded assessment has a SiteId and
	/// the activity list is non-empty. For example, a site with zero activities returns true and,
	/// with toast set, shows the alert.
	/// </summary>
	private async Task<bool> ValidateCompletion(bool toast)
	{
		bool failed = true;
		DailyRiskAssessment dra = await _dailyRiskAssessmentInstanceService.GetDailyRiskAssessmentById(DailyRiskAssessmentId);
		List<DailyRiskAssessmentWorkActivity> activities = await _workActivityService.GetDailyRiskAssessmentWorkActivitiesByDailyRiskAssessmentId(DailyRiskAssessmentId);
		if (dra.SiteId.HasValue && activities != null && activities.Count > 0)
		{
			failed = false;
		}
		else if (toast)
		{
			await _pageDialogService.DisplayAlertAsync("Oops..", "You must complete the site details section before moving on. ", "Ok, Lets do it");
		}
		return failed;
	}
}
