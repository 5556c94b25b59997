/*
 * Lists the delivery answers of one daily risk assessment and lets the user add or remove them. On
 * arrival it loads the assessment by id and keeps only the document answers keyed "Deliveries",
 * the key the delivery form writes. The refresh command and deletion reload the list the same way.
 * Every assignment to Deliveries passes through OnPropertyChanged, which shows the empty-state
 * overlay when the list is null or empty. Tapping an entry deletes it from storage and then
 * reloads.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels;

public class DeliveriesPageViewModel : ViewModelBase
{
	private List<DailyRiskAssessmentDocumentAnswer> _deliveries;

	private bool _showOverlay;

	private IDailyRiskAssessmentInstanceService _dailyRiskAssessmentInstanceService { get; }

	private IDailyRiskAssessmentDocumentAnswerService _dailyRiskAssessmentDocumentAnswerService { get; }

	public List<DailyRiskAssessmentDocumentAnswer> Deliveries
	{
		get
		{
			return _deliveries;
		}
		set
		{
			SetProperty(ref _deliveries, value, "Deliveries");
		}
	}

	public bool ShowOverlay
	{
		get
		{
			return _showOverlay;
		}
		set
		{
			SetProperty(ref _showOverlay, value, "ShowOverlay");
		}
	}

	public DelegateCommand RefreshDeliveriesCommand { get; }

	public DelegateCommand<object> DeliverySelectedCommand { get; }

	public DelegateCommand AddCommand { get; }

	public int DailyRiskAssessmentId { get; set; }

	public DeliveriesPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IDailyRiskAssessmentInstanceService dailyRiskAssessmentInstanceService, IDailyRiskAssessmentDocumentAnswerService dailyRiskAssessmentDocumentAnswerService)
		: base(navigationService, eventAggregator)
	{
		Title = "Deliveries";
		_dailyRiskAssessmentInstanceService = dailyRiskAssessmentInstanceService;
		_dailyRiskAssessmentDocumentAnswerService = dailyRiskAssessmentDocumentAnswerService;
		RefreshDeliveriesCommand = new DelegateCommand(RefreshDeliveries, CanExecute);
		DeliverySelectedCommand = new DelegateCommand<object>(DeliverySelected);
		AddCommand = new DelegateCommand(Add, CanExecute);
	}

	/// <summary>
	/// Opens the delivery form with the current id, and IsBusy stays true until that navigation
	/// call completes.
	/// </summary>
	private async void Add()
	{
		IsBusy = true;
		NavigationParameters parameters = new NavigationParameters();
		parameters.Add("DailyRiskAssessmentId", DailyRiskAssessmentId);
		await _navigationService.NavigateAsync("Delivery", parameters);
		IsBusy = false;
	}

	private async void RefreshDeliveries()
	{
		await LoadDeliveries();
	}

	/// <summary>
	/// Always assigns a new list, which is empty when the assessment, its answers or any
	/// "Deliveries" entries are missing, so the overlay updates through the property setter. For
	/// example, three answers of which one has Key "Deliveries" give a one-item list.
	/// </summary>
	private async Task LoadDeliveries()
	{
		IsBusy = true;
		DailyRiskAssessment dra = await _dailyRiskAssessmentInstanceService.GetDailyRiskAssessmentById(DailyRiskAssessmentId);
		if (dra != null && dra.DailyRiskAssessmentDocumentAnswers != null && dra.DailyRiskAssessmentDocumentAnswers.Any())
		{
			IEnumerable<DailyRiskAssessmentDocumentAnswer> deliveries = dra.DailyRiskAssessmentDocumentAnswers.Where((DailyRiskAssessmentDocumentAnswer p) => p.Key == "Deliveries");
			if (deliveries != null)
			{
				Deliveries = new List<DailyRiskAssessmentDocumentAnswer>(deliveries);
				IsBusy = false;
				return;
			}
		}
		Deliveries = new List<DailyRiskAssessmentDocumentAnswer>();
		IsBusy = false;
	}

	/// <summary>
	/// Selecting an item removes it: the service deletes the answer, then the list reloads.
	/// Parameters that are not answers, and taps while CanExecute is false, are ignored.
	/// </summary>
	private async void DeliverySelected(object item)
	{
		DailyRiskAssessmentDocumentAnswer delivery;
		if ((delivery = item as DailyRiskAssessmentDocumentAnswer) != null && CanExecute())
		{
			IsBusy = true;
			await _dailyRiskAssessmentDocumentAnswerService.DeleteDailyRiskAssessmentDocumentAnswer(delivery);
			await LoadDeliveries();
			IsBusy = false;
		}
	}

	public override async void OnNavigatedTo(NavigationParameters parameters)
	{
		base.OnNavigatedTo(parameters);
		if (!parameters.TryGetValue<int>("DailyRiskAssessmentId", out var riskId))
		{
			return;
		}
		DailyRiskAssessmentId = riskId;
		await LoadDeliveries();
	}

	protected override void OnPropertyChanged(PropertyChangedEventArgs args)
	{
		base.OnPropertyChanged(args);
		// Only the Deliveries change is handled, so the ShowOverlay change it causes does not
		// recurse.
		if (args.PropertyName == "Deliveries")
		{
			UpdateOverlayDisplay();
		}
	}

	private void UpdateOverlayDisplay()
	{
		ShowOverlay = Deliveries == null || !Deliveries.Any();
	}
}
