// Stand-in for the app's REST API (not reachable here): email addresses, distribution lists and the
// two email actions. GET email/sync and distributionlist/sync (incremental); POST
// SiteReport/Instance/Email and FormBuilder/FormInstances/Email: the report (by MobileReference) or
// form instance (by MobileFormId) must have been posted; the mail is kept in Store.SentMails with
// its recipients resolved (a distribution list's addresses, a project's users' emails, the typed
// addresses) and the answer is JSON true.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using VelneTia.ViewModels;
using VelneTia.ViewModels.FormBuilder;

namespace VelneTia.Stubs.ApiServer
{
    static class Emails
    {
        public static void Map(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/email/sync", (HttpRequest request) =>
            {
                lock (store.Lock)
                    return Api.Json(Api.Sync(store, store.Emails, request));
            });

            api.MapGet("/distributionlist/sync", (HttpRequest request) =>
            {
                lock (store.Lock)
                    return Api.Json(Api.Sync(store, store.DistributionLists, request));
            });

            api.MapPost("/SiteReport/Instance/Email", async (HttpContext context) =>
            {
                var mail = await Api.Read<FormBuilderEmailFormViewModel>(context.Request);
                if (mail == null)
                    return Api.BadBody();
                lock (store.Lock)
                {
                    var report = store.SiteReports.FirstOrDefault(r => r.MobileReference == mail.MobileFormId);
                    if (report == null)
                        return Api.NotFound($"No site report with MobileReference {mail.MobileFormId}.");
                    var project = store.Projects.FirstOrDefault(p => p.Id == report.ProjectId)?.Name;
                    return Keep(store, context, mail, "SiteReport", report.Id, $"Site report {project} {report.ReportDate:dd/MM/yyyy}");
                }
            });

            api.MapPost("/FormBuilder/FormInstances/Email", async (HttpContext context) =>
            {
                var mail = await Api.Read<FormBuilderEmailFormViewModel>(context.Request);
                if (mail == null)
                    return Api.BadBody();
                lock (store.Lock)
                {
                    var form = store.FormInstances.FirstOrDefault(f => f.MobileFormId == mail.MobileFormId);
                    if (form == null)
                        return Api.NotFound($"No form instance with MobileFormId {mail.MobileFormId}.");
                    return Keep(store, context, mail, "FormInstance", form.Id, $"{form.FormName} {form.DateCompleted ?? form.DateAdded:dd/MM/yyyy}");
                }
            });
        }

        static IResult Keep(Store store, HttpContext context, FormBuilderEmailFormViewModel mail, string kind, int itemId, string subject)
        {
            store.SentMails.Add(new SentMail
            {
                Kind = kind,
                ItemId = itemId,
                MobileFormId = mail.MobileFormId,
                ProjectId = mail.ProjectId,
                From = mail.FromEmail,
                UserId = mail.UserId ?? Api.User(context).Id,
                Subject = subject,
                To = Recipients(store, mail.Recipients),
                Request = mail,
                Sent = store.Now,
            });
            return Api.Json(true);
        }

        /// <summary>The addresses the mail goes to, each once. Emails[].Id is the device's own row
        /// id, so typed and picked addresses are taken by Address.</summary>
        public static List<string> Recipients(Store store, RecipientTypeViewModel recipients)
        {
            var to = new List<string>();
            foreach (var list in recipients?.DistributionLists ?? new())
            {
                var emailIds = store.DistributionLists.FirstOrDefault(d => d.Id == list.Id && !d.Deleted)?.EmailDistributionLists?
                    .Where(l => !l.Deleted).Select(l => l.EmailId) ?? Enumerable.Empty<int>();
                to.AddRange(store.Emails.Where(e => emailIds.Contains(e.Id) && !e.Deleted).Select(e => e.Address));
            }
            foreach (var project in recipients?.Projects ?? new())
                to.AddRange(store.Users.Where(u => u.Projects != null && u.Projects.Contains(project.Id)).Select(u => u.Email));
            to.AddRange((recipients?.Emails ?? new()).Select(e => e.Address));
            return to.Where(a => !string.IsNullOrWhiteSpace(a)).Select(a => a.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
