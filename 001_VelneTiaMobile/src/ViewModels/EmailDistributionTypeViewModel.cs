/*
 * Bindable recipient entry of a given distribution type. Only Selected raises change
 * notifications, and DisplayName, used to sort the recipient list, is computed on each read.
 */
using Prism.Mvvm;
using VelneTia.Mobile.Enums;
using System;

namespace VelneTia.Mobile.ViewModels;

public class EmailDistributionTypeViewModel : BindableBase
{
	public bool _selected;

	public bool CanAdd => Type == EmailDistributionType.Email;

	public int? LocalId { get; set; }

	public EmailDistributionType Type { get; set; }

	public int Id { get; set; }

	public string Name { get; set; }

	public string Value { get; set; }

	/// <summary>
	/// Gives Name followed by " - " and Value when Value is not blank, else Name or an empty
	/// string.
	/// </summary>
	public string DisplayName
	{
		get
		{
			if (!string.IsNullOrWhiteSpace(Value))
			{
				return Name + " - " + Value;
			}
			return Name ?? "";
		}
	}

	public bool Selected
	{
		get
		{
			return _selected;
		}
		set
		{
			SetProperty(ref _selected, value, "Selected");
		}
	}
}
