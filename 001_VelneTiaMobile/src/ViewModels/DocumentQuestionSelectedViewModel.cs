/*
 * Bindable selectable item: Name and Selected raise change notifications for the view, while
 * DocumentAnswerId is a plain nullable link to an answer.
 */
using Prism.Mvvm;
using System;

namespace VelneTia.Mobile.ViewModels;

public class DocumentQuestionSelectedViewModel : BindableBase
{
	private string _name;

	private bool _selected;

	public Guid? DocumentAnswerId { get; set; }

	public string Name
	{
		get
		{
			return _name;
		}
		set
		{
			SetProperty(ref _name, value, "Name");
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
