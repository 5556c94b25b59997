/*
 * Part A menu of a daily risk assessment: it keeps the id passed in as "DailyRiskAssessmentId" and
 * turns section taps into navigation. Taps go either to the shared Questions page with category
 * options or to ApplicableHazards, and the id is forwarded each time.
 */
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Services;
using System.Windows.Input;

namespace VelneTia.Mobile.ViewModels;

public class DailyRiskAssessmentPartAPageViewModel : ViewModelBase
{
	private ICommand tapCommand;

	private INavigationService _navigationService;

	public int DailyRiskAssessmentId { get; set; }

	public ICommand TapCommand
	{
		get
		{
			return tapCommand;
		}
	}

	public DailyRiskAssessmentPartAPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IAuthenticationService authenticationService)
		: base(navigationService, eventAggregator)
	{
		tapCommand = new Xamarin.Forms.Command(OnTapped);
		_navigationService = navigationService;
	}

	/// <summary>
	/// Navigation starts without being awaited. Site Hazards also asks the Questions page to show
	/// control measures and allow adding, while PPE passes only its category. Other section strings
	/// do nothing.
	/// </summary>
	private void OnTapped(object section)
	{
		NavigationParameters parameters = new NavigationParameters();
		parameters.Add("DailyRiskAssessmentId", DailyRiskAssessmentId);
		if ((string)section == "SiteHazards")
		{
			parameters.Add("QuestionCategory", "Site Hazards");
			parameters.Add("ShowControlMeasures", true);
			parameters.Add("AllowAdd", true);
			_navigationService.NavigateAsync("Questions", parameters);
		}
		else if ((string)section == "PPE")
		{
			parameters.Add("QuestionCategory", "PPE");
			_navigationService.NavigateAsync("Questions", parameters);
		}
		else if ((string)section == "ApplicableHazards")
		{
			_navigationService.NavigateAsync("ApplicableHazards", parameters);
		}
	}

	public override void OnNavigatedTo(NavigationParameters parameters)
	{
		base.OnNavigatedTo(parameters);
		// Without the parameter the previous id is kept.
		if (!parameters.TryGetValue<int>("DailyRiskAssessmentId", out var riskId))
		{
			return;
		}
		DailyRiskAssessmentId = riskId;
	}
}
