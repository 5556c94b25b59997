/*
 * Declares one call that sends a form view model to a list of recipient view models and returns a
 * bool.
 */
using VelneTia.Mobile.Enums;
using VelneTia.Mobile.ViewModels;
using VelneTia.ViewModels;
using VelneTia.ViewModels.FormBuilder;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface IEmailSendService
    {
        Task<bool> Send(EmailFormViewModel form, List<EmailDistributionTypeViewModel> recipients);
    }
}
