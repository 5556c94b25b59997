/*
 * Delivery entry form for one daily risk assessment. On arrival it loads the questions of the
 * "Deliveries" category and wraps each one in a QuestionAnswerViewModel whose Notes the user fills
 * in. Save requires notes on every question and stores one answer per question under the
 * "Deliveries" key. It then goes back with the assessment id so the list page can reload.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using VelneTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels;

public class DeliveryPageViewModel : ViewModelBase
{
	private ObservableCollection<QuestionAnswerViewModel> _deliveryQuestions;

	private IPageDialogService _pageDialogService { get; }

	private IDocumentQuestionService _documentQuestionService { get; }

	private IDailyRiskAssessmentDocumentAnswerService _dailyRiskAssessmentDocumentAnswerService { get; }

	public ObservableCollection<QuestionAnswerViewModel> DeliveryQuestions
	{
		get
		{
			return _deliveryQuestions;
		}
		set
		{
			SetProperty(ref _deliveryQuestions, value, "DeliveryQuestions");
		}
	}

	public DelegateCommand RefreshDeliveryQuestionsCommand { get; }

	public DelegateCommand SaveCommand { get; }

	public int DailyRiskAssessmentId { get; set; }

	public DeliveryPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService pageDialogService, IDocumentQuestionService documentQuestionService, IDailyRiskAssessmentDocumentAnswerService dailyRiskAssessmentDocumentAnswerService)
		: base(navigationService, eventAggregator)
	{
		_pageDialogService = pageDialogService;
		_documentQuestionService = documentQuestionService;
		_dailyRiskAssessmentDocumentAnswerService = dailyRiskAssessmentDocumentAnswerService;
		RefreshDeliveryQuestionsCommand = new DelegateCommand(RefreshDeliveryQuestions, CanExecute);
		SaveCommand = new DelegateCommand(Save, CanExecute);
	}

	private async void RefreshDeliveryQuestions()
	{
		await LoadQuestions();
	}

	/// <summary>
	/// Each answer is new, with a fresh Guid, the question text as HazardQuestion and the notes as
	/// HazardAnswer. Going back passes the id, which the previous page reads in OnNavigatedTo. If
	/// validation fails, nothing is stored and the page stays open.
	/// </summary>
	private async void Save()
	{
		IsBusy = true;
		if (await ValidForm())
		{
			foreach (QuestionAnswerViewModel deliveryQuestion in DeliveryQuestions)
			{
				await _dailyRiskAssessmentDocumentAnswerService.UpdateDailyRiskAssessmentDocumentAnswer(new DailyRiskAssessmentDocumentAnswer
				{
					Key = "Deliveries",
					DocumentAnswerId = Guid.NewGuid(),
					DailyRiskAssessmentId = DailyRiskAssessmentId,
					HazardQuestion = deliveryQuestion.DocumentQuestion.Question,
					HazardAnswer = deliveryQuestion.Notes
				});
			}
			NavigationParameters parameters = new NavigationParameters();
			parameters.Add("DailyRiskAssessmentId", DailyRiskAssessmentId);
			await _navigationService.GoBackAsync(parameters);
		}
		IsBusy = false;
	}

	/// <summary>
	/// Fails if any question has blank or whitespace notes. For example, three questions with one
	/// blank store none of them, while an empty question list passes.
	/// </summary>
	private async Task<bool> ValidForm()
	{
		if (DeliveryQuestions.Any((QuestionAnswerViewModel p) => string.IsNullOrWhiteSpace(p.Notes)))
		{
			await _pageDialogService.DisplayAlertAsync("Notes", "Please add delivery notes.", "OK");
			return false;
		}
		return true;
	}

	public override async void OnNavigatedTo(NavigationParameters parameters)
	{
		base.OnNavigatedTo(parameters);
		// Without the id no questions are loaded.
		if (!parameters.TryGetValue<int>("DailyRiskAssessmentId", out var riskId))
		{
			return;
		}
		DailyRiskAssessmentId = riskId;
		await LoadQuestions();
	}

	/// <summary>
	/// Replaces the whole collection with fresh wrappers, so a refresh discards any notes already
	/// typed.
	/// </summary>
	private async Task LoadQuestions()
	{
		IsBusy = true;
		List<DocumentQuestionViewModel> deliveryQuestions = await _documentQuestionService.GetDocumentQuestionsByCategoryName("Deliveries");
		DeliveryQuestions = new ObservableCollection<QuestionAnswerViewModel>(deliveryQuestions.Select((DocumentQuestionViewModel p) => new QuestionAnswerViewModel
		{
			DocumentQuestion = p
		}));
		IsBusy = false;
	}
}
