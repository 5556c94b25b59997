/*
 * Asks the API to email a stored site form or site report to a set of recipients, and reports
 * success as a bool. Send picks the path by form type and reads the local record to find the id
 * the server knows it by. It then posts an email request built from that id, the user and project
 * held on App, and the recipients split by kind. Any exception along the way, including one from
 * the post, becomes false.
 */
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Enums;
using VelneTia.Mobile.ViewModels;
using VelneTia.ViewModels;
using VelneTia.ViewModels.FormBuilder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class EmailSendService : IEmailSendService
    {
        private IApiService _apiService { get; }
        private ISiteFormInstanceService _siteFormInstanceService { get; }
        private ISiteReportService _siteReportService { get; }

        public EmailSendService(IApiService apiService, ISiteFormInstanceService siteFormInstanceService, ISiteReportService siteReportService)
        {
            _apiService = apiService;
            _siteFormInstanceService = siteFormInstanceService;
            _siteReportService = siteReportService;
        }

        public async Task<bool> Send(EmailFormViewModel form, List<EmailDistributionTypeViewModel> recipients)
        {
            try
            {
                switch (form.Type)
                {
                    case EmailFormType.SiteForm:
                        return await EmailSiteForm(form.Id, recipients);
                    case EmailFormType.SiteReport:
                        return await EmailSiteReport(form.Id, recipients);
                    // Form types other than the two above fall through to the false at the end.
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                return false;
            }   
            return false;
        }

        private async Task<bool> EmailSiteForm(int id, List<EmailDistributionTypeViewModel> recipients)
        {
            var form = await _siteFormInstanceService.GetSiteFormInstance(id);
            // A form with no MobileFormId has no server-side id to name, so nothing is posted.
            if (form == null || form.MobileFormId.HasValue == false)
            {
                return false;
            }

            return await _apiService.Post<bool>(CreateEmailForm(form.MobileFormId.Value, recipients), "FormBuilder/FormInstances/Email");
        }

        private async Task<bool> EmailSiteReport(int id, List<EmailDistributionTypeViewModel> recipients)
        {
            var siteReport = await _siteReportService.GetSiteReport(id);
            if (siteReport == null)
            {
                return false;
            }

            // A site report is named to the server by its MobileReference and is posted to a
            // different route from forms.
            return await _apiService.Post<bool>(CreateEmailForm(siteReport.MobileReference, recipients), "SiteReport/Instance/Email");
        }

        private FormBuilderEmailFormViewModel CreateEmailForm(Guid formId, List<EmailDistributionTypeViewModel> recipients)
        {
               return new FormBuilderEmailFormViewModel
               {
                   ProjectId = App.ProjectId,
                   FromEmail = App.UserEmail,
                   MobileFormId = formId,
                   UserId = App.UserId,
                   Recipients = CreateRecipients(recipients)
               };
        }

        /// <summary>
        /// Sorts recipients into three lists by Type; a list is empty, never null, when no
        /// recipient has that type. Project and distribution list entries carry only Id, while
        /// email entries take LocalId, Name and Value as the address. A null recipients list throws
        /// here, and Send turns that into false.
        /// </summary>
        private RecipientTypeViewModel CreateRecipients(List<EmailDistributionTypeViewModel> recipients)
        {
            return new RecipientTypeViewModel
            {
                Projects = recipients.Where(p => p.Type == EmailDistributionType.Project).Any() ? recipients.Where(p => p.Type == EmailDistributionType.Project).Select(p => new ProjectRecipientViewModel { Id = p.Id }).ToList() : new List<ProjectRecipientViewModel>(),
                DistributionLists = recipients.Where(p => p.Type == EmailDistributionType.DistributionList).Any() ? recipients.Where(p => p.Type == EmailDistributionType.DistributionList).Select(p => new DistributionListRecipientViewModel { Id = p.Id }).ToList() : new List<DistributionListRecipientViewModel>(),
                Emails = recipients.Where(p => p.Type == EmailDistributionType.Email).Any() ? recipients.Where(p => p.Type == EmailDistributionType.Email).Select(p => new EmailRecipientViewModel { Id = p.LocalId, Name = p.Name, Address = p.Value }).ToList() : new List<EmailRecipientViewModel>(),
            };
        }
    }
}
