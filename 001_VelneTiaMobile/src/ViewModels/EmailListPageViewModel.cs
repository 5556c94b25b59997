/*
 * Recipient list for sending a form by email. The page is first reached with a "FormType"
 * parameter holding the form. The "AddEmail" page returns chosen recipients under "Added", which
 * are appended, and after every arrival the list is rebuilt sorted by DisplayName. Complete asks
 * for confirmation, passes the form and all recipients to the email send service, and goes back
 * only on success. ShowOverlay and HasItemsSelected track whether the list is empty.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace VelneTia.Mobile.ViewModels;

public class EmailListPageViewModel : ViewModelBase
{
	private ObservableCollection<EmailDistributionTypeViewModel> _emailTypes;

	private bool _showOverlay;

	private bool _showDistributionType;

	private bool _hasItemsSelected;

	private IPageDialogService _pageDialogService { get; }

	private IEmailSendService _emailSendService { get; }

	public EmailFormViewModel Form { get; set; }

	public ObservableCollection<EmailDistributionTypeViewModel> EmailTypes
	{
		get
		{
			return _emailTypes;
		}
		set
		{
			SetProperty(ref _emailTypes, value, "EmailTypes");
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

	public bool ShowDistributionType
	{
		get
		{
			return _showDistributionType;
		}
		set
		{
			SetProperty(ref _showDistributionType, value, "ShowDistributionType");
		}
	}

	public bool HasItemsSelected
	{
		get
		{
			return _hasItemsSelected;
		}
		set
		{
			SetProperty(ref _hasItemsSelected, value, "HasItemsSelected");
		}
	}

	public DelegateCommand<object> DeleteEmailTypeCommand { get; }

	public DelegateCommand AddCommand { get; }

	public DelegateCommand<string> TypeCommand { get; }

	public DelegateCommand CompleteCommand { get; }

	public EmailListPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService pageDialogService, IEmailSendService emailSendService)
		: base(navigationService, eventAggregator)
	{
		Title = "Recipients";
		_pageDialogService = pageDialogService;
		_emailSendService = emailSendService;
		DeleteEmailTypeCommand = new DelegateCommand<object>(DeleteEmailType);
		AddCommand = new DelegateCommand(Add, CanExecute);
		TypeCommand = new DelegateCommand<string>(TypeSelected);
		CompleteCommand = new DelegateCommand(Complete, CanExecute);
		// Starts true, and HaveItems recalculates it on arrival and after each deletion.
		HasItemsSelected = true;
	}

	/// <summary>
	/// Removing from the collection raises no EmailTypes property change, so the overlay and the
	/// item flag are refreshed by hand.
	/// </summary>
	private void DeleteEmailType(object item)
	{
		EmailDistributionTypeViewModel emailType;
		if ((emailType = item as EmailDistributionTypeViewModel) != null && CanExecute())
		{
			IsBusy = true;
			EmailTypes.Remove(emailType);
			UpdateOverlayDisplay();
			HaveItems();
			IsBusy = false;
		}
	}

	private void Add()
	{
		IsBusy = true;
		// Toggles the distribution type picker, and choosing a type hides it again.
		ShowDistributionType = !ShowDistributionType;
		IsBusy = false;
	}

	private async void TypeSelected(string type)
	{
		IsBusy = true;
		ShowDistributionType = false;
		NavigationParameters parameters = new NavigationParameters();
		parameters.Add("Type", type);
		// Passes a separate List copy of the current recipients, or an empty list when there is no
		// collection yet.
		parameters.Add("Current", (EmailTypes != null) ? EmailTypes.ToList() : new List<EmailDistributionTypeViewModel>());
		await _navigationService.NavigateAsync("AddEmail", parameters, true, true);
		IsBusy = false;
	}

	private async void Complete()
	{
		// A null or empty list returns before IsBusy is set, and nothing is sent.
		if (EmailTypes == null || !EmailTypes.Any())
		{
			return;
		}
		IsBusy = true;
		if (await _pageDialogService.DisplayAlertAsync("Send", "Confirm Send", "Yes", "No"))
		{
			// The send result decides the outcome: true closes the page, and false shows a retry
			// alert and keeps the recipients.
			if (await _emailSendService.Send(Form, EmailTypes.ToList()))
			{
				await _navigationService.GoBackAsync();
			}
			else
			{
				await _pageDialogService.DisplayAlertAsync("Error", "Failed to send, please retry", "OK");
			}
		}
		IsBusy = false;
	}

	public override void OnNavigatedTo(NavigationParameters parameters)
	{
		base.OnNavigatedTo(parameters);
		// The collection is created once so that "Added" items have something to join.
		if (EmailTypes == null)
		{
			EmailTypes = new ObservableCollection<EmailDistributionTypeViewModel>();
		}
		EmailFormViewModel form;
		List<EmailDistributionTypeViewModel> addEmails;
		if (parameters.TryGetValue<EmailFormViewModel>("FormType", out form))
		{
			Form = form;
		}
		else if (parameters.TryGetValue<List<EmailDistributionTypeViewModel>>("Added", out addEmails) && addEmails != null && addEmails.Any())
		{
			addEmails.ForEach(delegate(EmailDistributionTypeViewModel p)
			{
				EmailTypes.Add(p);
			});
		}
		// Sorting builds a new collection, so an existing "B" plus an added "A" becomes "A", "B".
		// This runs even when neither parameter was present.
		EmailTypes = new ObservableCollection<EmailDistributionTypeViewModel>(EmailTypes.OrderBy((EmailDistributionTypeViewModel p) => p.DisplayName));
		UpdateOverlayDisplay();
		HaveItems();
	}

	private void HaveItems()
	{
		HasItemsSelected = EmailTypes != null && EmailTypes.Any();
	}

	protected override void OnPropertyChanged(PropertyChangedEventArgs args)
	{
		base.OnPropertyChanged(args);
		// Runs on every property change. The ShowOverlay change it triggers stops there, because
		// SetProperty raises only when the value differs.
		UpdateOverlayDisplay();
	}

	private void UpdateOverlayDisplay()
	{
		ShowOverlay = EmailTypes == null || !EmailTypes.Any();
	}
}
