using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Services;
using System.Windows.Input;

namespace VelneTia.Mobile.ViewModels;

/// <summary>
/// Menu for part B: emergency arrangements, activities, permits and deliveries.
/// </summary>
public class DailyRiskAssessmentPartBPageViewModel : ViewModelBase
{
	public int DailyRiskAssessmentId { get; set; }

	public ICommand TapCommand { get; }

	public DailyRiskAssessmentPartBPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IAuthenticationService authenticationService)
		: base(navigationService, eventAggregator)
	{
		TapCommand = new Xamarin.Forms.Command(OnTapped);
	}

	private void OnTapped(object s)
	{
		NavigationParameters q = new NavigationParameters();
		q.Add("DailyRiskAssessmentId", DailyRiskAssessmentId);
		NavigationParameters e = q;
		string p = s as string;
		// Null or non-string parameters are ignored. So are taps while CanExecute reports false.
		if (p == null || !CanExecute())
		{
			return;
		}
		if (p == "EmergencyArrangements")
		{
			_navigationService.NavigateAsync("EmergencyArrangements", e);
		}
		else if (p == "Activities")
		{
			_navigationService.NavigateAsync("Activities", e);
		}
		else if (p == "Permits")
		{
			// Permits reuse the Questions page under this category, with notes shown.
			e.Add("QuestionCategory", "Permit to work");
			e.Add("ShowNotes", true);
			_navigationService.NavigateAsync("Questions", e);
		}
		else if (p == "Deliveries")
		{
			_navigationService.NavigateAsync("Deliveries", e);
		}
	}

	public override void OnNavigatedTo(NavigationParameters parameters)
	{
		base.OnNavigatedTo(parameters);
		if (!parameters.TryGetValue<int>("DailyRiskAssessmentId", out var riskId))
		{
			return;
		}
		DailyRiskAssessmentId = riskId;
	}
}
