/*
 * Part B menu of a daily risk assessment: it stores the incoming "DailyRiskAssessmentId" and
 * passes that id along with each section tap. Taps go to emergency arrangements, activities or
 * deliveries, or to the shared Questions page for permits.
 */
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Services;
using System.Windows.Input;

namespace VelneTia.Mobile.ViewModels;

public class DailyRiskAssessmentPartBPageViewModel : ViewModelBase
{
	public int DailyRiskAssessmentId { get; set; }

	public ICommand TapCommand { get; }

	public DailyRiskAssessmentPartBPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IAuthenticationService authenticationService)
		: base(navigationService, eventAggregator)
	{
		TapCommand = new Xamarin.Forms.Command(OnTapped);
	}

	/// <summary>
	/// Taps are dropped when the parameter is not a string or when CanExecute is false. The permits
	/// entry reuses the Questions page with the "Permit to work" category and notes shown, and
	/// navigation is not awaited.
	/// </summary>
	private void OnTapped(object item)
	{
		NavigationParameters parameters = new NavigationParameters();
		parameters.Add("DailyRiskAssessmentId", DailyRiskAssessmentId);
		string section = item as string;
		if (section == null || !CanExecute())
		{
			return;
		}
		if (section == "EmergencyArrangements")
		{
			_navigationService.NavigateAsync("EmergencyArrangements", parameters);
		}
		else if (section == "Activities")
		{
			_navigationService.NavigateAsync("Activities", parameters);
		}
		else if (section == "Permits")
		{
			parameters.Add("QuestionCategory", "Permit to work");
			parameters.Add("ShowNotes", true);
			_navigationService.NavigateAsync("Questions", parameters);
		}
		else if (section == "Deliveries")
		{
			_navigationService.NavigateAsync("Deliveries", parameters);
		}
	}

	public override void OnNavigatedTo(NavigationParameters parameters)
	{
		base.OnNavigatedTo(parameters);
		// The id is replaced only when the parameter is present.
		if (!parameters.TryGetValue<int>("DailyRiskAssessmentId", out var riskId))
		{
			return;
		}
		DailyRiskAssessmentId = riskId;
	}
}
