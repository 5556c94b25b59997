/*
 * Identifies, by type and id, the form an email is sent for.
 */
using VelneTia.Mobile.Enums;
using System;

namespace VelneTia.Mobile.ViewModels;

public class EmailFormViewModel
{
	public EmailFormType Type { get; set; }

	public int Id { get; set; }
}
