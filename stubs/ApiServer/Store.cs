// Stand-in for the app's REST API and identity server (not reachable here): the in-memory data.
// Loaded from seed.json (plain values only) and holding everything the app sends. Tests read and
// change it; Change/Delete/Add stamp the change time so the next incremental sync carries it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using VelneTia.ViewModels;
using VelneTia.ViewModels.FormBuilder;
using VelneTia.ViewModels.Pva;
using VelneTia.ViewModels.SiteReport;

namespace VelneTia.Stubs.ApiServer
{
    public class Store
    {
        /// <summary>Every handler works under this lock; the helpers below take it too.</summary>
        public readonly object Lock = new object();

        /// <summary>The server's clock (UTC): change stamps, token expiry. Tests may replace it.</summary>
        public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;
        public DateTime Now => Clock();

        public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromHours(1);

        /// <summary>Rows changed up to this long before lastSynced are sent again (slack for the
        /// client's and the server's clocks).</summary>
        public TimeSpan SyncSlack { get; set; } = TimeSpan.FromSeconds(2);

        /// <summary>HMAC key of the access tokens' signature (the client does not check it).</summary>
        public byte[] SigningKey { get; } = RandomNumberGenerator.GetBytes(32);

        // ---- seed data ----
        public List<ProjectViewModel> Projects { get; set; } = new List<ProjectViewModel>();
        public List<UserRow> Users { get; set; } = new List<UserRow>();
        public List<EmployeeViewModel> Employees { get; set; } = new List<EmployeeViewModel>();
        public List<SiteViewModel> Sites { get; set; } = new List<SiteViewModel>();
        public List<WorkActivityViewModel> WorkActivities { get; set; } = new List<WorkActivityViewModel>();
        public List<EmergencyDocumentRow> EmergencyArrangementDocuments { get; set; } = new List<EmergencyDocumentRow>();
        public List<DocumentQuestionCategoryViewModel> DocumentQuestionCategories { get; set; } = new List<DocumentQuestionCategoryViewModel>();
        public List<DocumentQuestionViewModel> DocumentQuestions { get; set; } = new List<DocumentQuestionViewModel>();
        public List<SiteReportQuestionViewModel> SiteReportQuestions { get; set; } = new List<SiteReportQuestionViewModel>();
        public List<SiteReportEventTypeViewModel> EventTypes { get; set; } = new List<SiteReportEventTypeViewModel>();
        /// <summary>Activity details; Actual, Reason and SiteReportInstanceId are set by PUT Activity/Detail/Mobile.</summary>
        public List<UpdateActivityMobileDetailViewModel> ActivityDetails { get; set; } = new List<UpdateActivityMobileDetailViewModel>();
        /// <summary>Seed snags and every snag posted; closing sets the Close* fields.</summary>
        public List<SiteReportSnagsViewModel> Snags { get; set; } = new List<SiteReportSnagsViewModel>();
        public List<SignableBriefTypeViewModel> SignableBriefTypes { get; set; } = new List<SignableBriefTypeViewModel>();
        public List<SignableBriefRow> SignableBriefs { get; set; } = new List<SignableBriefRow>();
        public List<SitePackFolder> SitePackFolders { get; set; } = new List<SitePackFolder>();
        public List<SitePackFileRow> SitePackFiles { get; set; } = new List<SitePackFileRow>();
        public List<EmailViewModel> Emails { get; set; } = new List<EmailViewModel>();
        public List<DistributionListViewModel> DistributionLists { get; set; } = new List<DistributionListViewModel>();
        public List<FormBuilderFormViewModel> Forms { get; set; } = new List<FormBuilderFormViewModel>();
        /// <summary>Seed file contents by name (PDFs as Text, images as Base64); rows name one in File.</summary>
        public Dictionary<string, SeedFile> Files { get; set; } = new Dictionary<string, SeedFile>();

        // ---- received from the app ----
        public List<SignableBriefInstanceViewModel> SignableBriefInstances { get; set; } = new List<SignableBriefInstanceViewModel>();
        public List<DailyRiskAssessmentRow> DailyRiskAssessments { get; set; } = new List<DailyRiskAssessmentRow>();
        public List<SiteReportInstanceViewModel> SiteReports { get; set; } = new List<SiteReportInstanceViewModel>();
        public List<SiteReportCloseCallsViewModel> CloseCalls { get; set; } = new List<SiteReportCloseCallsViewModel>();
        public List<SiteReportResourcesViewModel> Resources { get; set; } = new List<SiteReportResourcesViewModel>();
        public List<FormInstanceRow> FormInstances { get; set; } = new List<FormInstanceRow>();
        public List<SentMail> SentMails { get; set; } = new List<SentMail>();
        public List<ForgotPasswordRequest> ForgotPasswordRequests { get; set; } = new List<ForgotPasswordRequest>();
        public List<IssuedToken> AccessTokens { get; set; } = new List<IssuedToken>();
        public List<IssuedRefreshToken> RefreshTokens { get; set; } = new List<IssuedRefreshToken>();

        public static Store Load(string seedPath)
        {
            var store = new Store();
            JsonConvert.PopulateObject(File.ReadAllText(seedPath), store);
            store.Prepare();
            return store;
        }

        /// <summary>Fills what the seed leaves out: change stamps a day old (so a first sync sees
        /// the rows and no later incremental one does), today's date on activity details without
        /// one, file contents from Files, child keys.</summary>
        void Prepare()
        {
            var seedTime = Now.AddDays(-1);
            var rows = new IEnumerable<BaseViewModel>[] { Projects, Employees, Sites, WorkActivities, EmergencyArrangementDocuments,
                DocumentQuestionCategories, DocumentQuestions, SiteReportQuestions, EventTypes, Snags, SignableBriefs,
                SitePackFiles, Emails, DistributionLists, Forms }.SelectMany(r => r);
            foreach (var row in rows.Where(r => r.DateTimeCreated == default))
                row.DateTimeCreated = seedTime;
            foreach (var detail in ActivityDetails.Where(d => d.Date == default))
                detail.Date = Now.Date;
            foreach (var row in EmergencyArrangementDocuments.Cast<IFileRow>().Concat(SignableBriefs).Concat(SitePackFiles))
                if (row.File != null && row.Content == null)
                    row.Content = Files[row.File].Bytes();
            foreach (var form in Forms)
                foreach (var q in form.FormQuestions ?? Enumerable.Empty<FormBuilderFormQuestionViewModel>())
                    if (q.FormId == 0) q.FormId = form.Id;
            foreach (var list in DistributionLists)
                foreach (var link in list.EmailDistributionLists ?? new List<EmailDistributionListViewModel>())
                    link.DistributionListId = list.Id;
        }

        public static DateTime Stamp(BaseViewModel row) => row.DateTimeChanged ?? row.DateTimeCreated;

        /// <summary>Changes a row and stamps it, so the next incremental sync returns it.</summary>
        public void Change<T>(T row, Action<T> change) where T : BaseViewModel
        {
            lock (Lock)
            {
                change(row);
                row.DateTimeChanged = Now;
            }
        }

        /// <summary>Soft delete: the row is served with Deleted:true where includeDeleted is asked.</summary>
        public void Delete(BaseViewModel row) => Change(row, r => r.Deleted = true);

        public static int NextId<T>(IEnumerable<T> list) where T : BaseViewModel => list.Select(r => r.Id).DefaultIfEmpty(0).Max() + 1;

        public UserRow UserByEmail(string email) =>
            Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

        public UserRow UserById(string id) =>
            Users.FirstOrDefault(u => string.Equals(u.Id, id, StringComparison.OrdinalIgnoreCase));

        /// <summary>The snag's action owner is this user and it is neither closed nor deleted.</summary>
        public static bool IsOpenFor(SiteReportSnagsViewModel snag, string userId) =>
            !snag.Deleted && snag.CloseDate == null && Guid.TryParse(userId, out var id) && snag.ActionOwnerId == id;
    }

    /// <summary>A sign-in account: the user DTO plus its password (never served).</summary>
    public class UserRow : UserViewModel
    {
        public string Password { get; set; }
        public bool ShouldSerializePassword() => false;
        public UserViewModel ToViewModel() => new UserViewModel
        {
            Id = Id, Email = Email, GivenName = GivenName, FamilyName = FamilyName, Role = Role, Projects = Projects?.ToList() ?? new List<int>()
        };
    }

    public class SeedFile
    {
        /// <summary>Plain-text content (a PDF is short plain text).</summary>
        public string Text { get; set; }
        /// <summary>Binary content (a PNG) as base64.</summary>
        public string Base64 { get; set; }
        public byte[] Bytes() => Base64 != null ? Convert.FromBase64String(Base64) : Encoding.Latin1.GetBytes(Text ?? "");
    }

    /// <summary>A row with a downloadable file: File names the seed entry, Content holds the bytes.
    /// Neither is served in lists.</summary>
    public interface IFileRow
    {
        string File { get; set; }
        byte[] Content { get; set; }
    }

    public class SignableBriefRow : SignableBriefViewModel, IFileRow
    {
        public string File { get; set; }
        public byte[] Content { get; set; }
        public bool ShouldSerializeFile() => false;
        public bool ShouldSerializeContent() => false;
    }

    public class SitePackFileRow : SitePackViewModel, IFileRow
    {
        /// <summary>0 = the project's root.</summary>
        public int FolderId { get; set; }
        public string File { get; set; }
        public byte[] Content { get; set; }
        public bool ShouldSerializeFile() => false;
        public bool ShouldSerializeContent() => false;
    }

    public class SitePackFolder
    {
        public int FolderId { get; set; }
        public int ParentFolder { get; set; }
        public string FolderName { get; set; }
        public int ProjectId { get; set; }
    }

    public class EmergencyDocumentRow : EmergencyArrangementDocumentViewModel, IFileRow
    {
        public string File { get; set; }
        public byte[] Content { get; set; }
        public bool ShouldSerializeFile() => false;
        public bool ShouldSerializeContent() => false;
    }

    /// <summary>A received POST DailyRiskAssessmentInstance, with the id the server gave it.</summary>
    public class DailyRiskAssessmentRow : NewDailyRiskAssessmentInstanceViewModel
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public DateTime Received { get; set; }
    }

    /// <summary>A received POST FormBuilder/FormInstances (upserted by MobileFormId).</summary>
    public class FormInstanceRow : FormBuilderFormInstanceViewModel
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public DateTime Received { get; set; }
    }

    /// <summary>A mail the server would have sent for an email action, recipients resolved.</summary>
    public class SentMail
    {
        /// <summary>"SiteReport" or "FormInstance".</summary>
        public string Kind { get; set; }
        /// <summary>The server id of the report or form instance mailed.</summary>
        public int ItemId { get; set; }
        public Guid MobileFormId { get; set; }
        public int ProjectId { get; set; }
        public string From { get; set; }
        public string UserId { get; set; }
        public string Subject { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public FormBuilderEmailFormViewModel Request { get; set; }
        public DateTime Sent { get; set; }
    }

    public class ForgotPasswordRequest
    {
        public string Email { get; set; }
        public DateTime Received { get; set; }
    }

    public class IssuedToken
    {
        public string Token { get; set; }
        public string UserId { get; set; }
        public DateTime Expires { get; set; }
    }

    public class IssuedRefreshToken
    {
        public string Token { get; set; }
        public string UserId { get; set; }
        public DateTime Issued { get; set; }
        /// <summary>Set when the refresh_token grant has accepted it: it is then refused.</summary>
        public bool Spent { get; set; }
    }
}
