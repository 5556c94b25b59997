/*
 * Sets up the Prism application in three parts: process-wide session values held in static
 * properties, every service registered as a container singleton, and every page mapped to the name
 * that navigation URIs use. Prism calls RegisterTypes before OnInitialized, so all services and
 * page names exist before the first navigation runs. Because the session values are static, any
 * page, view model or service can read and change them without injection, and all of them see the
 * same values.
 */
using System;
using System.Collections.Generic;
using Prism;
using Prism.Ioc;
using VelneTia.Mobile.Services;
using VelneTia.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace VelneTia.Mobile
{
    /// <summary>
    /// The application: the signed-in user's state that pages and services share, the services
    /// and the pages under their navigation names. It opens on the Login page.
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Static, so one value lives for the whole process; false until some code assigns it.
        /// </summary>
        public static bool Offline { get; set; }
        /// <summary>
        /// Null until assigned; held as text, unlike the integer RoleId and ProjectId below.
        /// </summary>
        public static string UserId { get; set; }
        public static string UserEmail { get; set; }
        public static string Role { get; set; }
        /// <summary>
        /// Defaults to 0 before any assignment, so this property alone can't tell an unset role
        /// from a role numbered 0.
        /// </summary>
        public static int RoleId { get; set; }
        /// <summary>
        /// Also 0 until set; ProjectName is a separate property, so code that changes the project
        /// must update both or they drift apart.
        /// </summary>
        public static int ProjectId { get; set; }
        public static string ProjectName { get; set; }
        /// <summary>
        /// Null until assigned, so readers must check for null before enumerating. Being an
        /// IEnumerable, a lazily built sequence would be evaluated again on every enumeration.
        /// </summary>
        public static IEnumerable<int> AssignedProjects { get; set; }
        /// <summary>
        /// Nullable, like LastTapped below: null means no time has been assigned in this process
        /// yet.
        /// </summary>
        public static DateTime? LastSynced { get; set; }
        public static DateTime? LastTapped { get; set; }

        /// <summary>
        /// The optional initializer is handed to Prism so a platform project can add its own
        /// registrations; null means it adds none.
        /// </summary>
        public App(IPlatformInitializer initializer = null) : base(initializer) { }

        protected override async void OnInitialized()
        {
            // Loads the App XAML, including its resource dictionary, before any page exists, so
            // pages and converters that look up Application.Current.Resources find their entries.
            InitializeComponent();
            // A two-segment URI: Prism creates the page registered as NavigationPage and pushes
            // the page registered as Login inside it, giving Login a navigation bar and back
            // stack. Both segments must match names registered in RegisterTypes.
            await NavigationService.NavigateAsync("NavigationPage/Login");
        }

        /// <summary>
        /// Prism calls this once at start-up; every later constructor injection and every
        /// navigation name depends on what is registered here.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each service is a singleton: the container builds it on first resolve and hands the
            // same object to later requests for that interface, so any state a service keeps is
            // shared by every page that uses it.
            containerRegistry.RegisterSingleton<IApiService, ApiService>();
            containerRegistry.RegisterSingleton<IAuthenticationService, AuthenticationService>();
            containerRegistry.RegisterSingleton<IUserService, UserService>();
            containerRegistry.RegisterSingleton<IProjectService, ProjectService>();
            containerRegistry.RegisterSingleton<ILastSyncService, LastSyncService>();
            containerRegistry.RegisterSingleton<ISyncService, SyncService>();
            containerRegistry.RegisterSingleton<ISiteService, SiteService>();
            containerRegistry.RegisterSingleton<IPhotoService, PhotoService>();
            containerRegistry.RegisterSingleton<ISitePackService, SitePackService>();
            containerRegistry.RegisterSingleton<ISitePackOfflineFileService, SitePackOfflineFileService>();
            containerRegistry.RegisterSingleton<ISitePackOfflineFolderService, SitePackOfflineFolderService>();
            containerRegistry.RegisterSingleton<ITaskBriefService, TaskBriefService>();
            containerRegistry.RegisterSingleton<ITaskBriefApiDocumentService, TaskBriefApiDocumentService>();
            containerRegistry.RegisterSingleton<IEmployeeService, EmployeeService>();
            containerRegistry.RegisterSingleton<IEmployeeSignatureService, EmployeeSignatureService>();
            containerRegistry.RegisterSingleton<IDailyRiskAssessmentInstanceService, DailyRiskAssessmentInstanceService>();
            containerRegistry.RegisterSingleton<IDailyRiskAssessmentDocumentAnswerService, DailyRiskAssessmentDocumentAnswerService>();
            containerRegistry.RegisterSingleton<IDailyRiskAssessmentWorkActivityService, DailyRiskAssessmentWorkActivityService>();
            // IWorkActivityService resolves to the DailyRiskAssessmentWorkActivityService class,
            // the same implementation as IDailyRiskAssessmentWorkActivityService above, so a
            // change to that class affects consumers of both interfaces.
            containerRegistry.RegisterSingleton<IWorkActivityService, DailyRiskAssessmentWorkActivityService>();
            containerRegistry.RegisterSingleton<IDocumentQuestionService, DocumentQuestionService>();
            containerRegistry.RegisterSingleton<IControlMeasureService, ControlMeasureService>();
            containerRegistry.RegisterSingleton<IHazardService, HazardService>();
            containerRegistry.RegisterSingleton<IPPEPhotoService, PPEPhotoService>();
            containerRegistry.RegisterSingleton<IEmergencyArrangementDocumentService, EmergencyArrangementDocumentService>();
            containerRegistry.RegisterSingleton<ISiteReportService, SiteReportService>();
            containerRegistry.RegisterSingleton<ISiteReportQuestionService, SiteReportQuestionService>();
            containerRegistry.RegisterSingleton<ISiteReportQuestionAnswerService, SiteReportQuestionAnswerService>();
            containerRegistry.RegisterSingleton<ISiteReportActivityService, SiteReportActivityService>();
            containerRegistry.RegisterSingleton<ISiteReportActivityDetailService, SiteReportActivityDetailService>();
            containerRegistry.RegisterSingleton<ISiteReportActivityInstanceService, SiteReportActivityInstanceService>();
            // The concrete class is registered as well, so a constructor can ask for
            // SiteReportActivityInstanceService itself rather than its interface; this is a
            // registration separate from the interface one above.
            containerRegistry.RegisterSingleton<SiteReportActivityInstanceService>();
            containerRegistry.RegisterSingleton<ISiteReportCloseCallService, SiteReportCloseCallService>();
            containerRegistry.RegisterSingleton<ISiteReportEventTypeService, SiteReportEventTypeService>();
            containerRegistry.RegisterSingleton<ISiteReportNoteService, SiteReportNoteService>();
            containerRegistry.RegisterSingleton<ISiteReportNotePhotoService, SiteReportNotePhotoService>();
            containerRegistry.RegisterSingleton<ISiteReportResourceService, SiteReportResourceService>();
            containerRegistry.RegisterSingleton<ISiteReportSnagService, SiteReportSnagService>();
            containerRegistry.RegisterSingleton<ISnagService, SnagService>();
            containerRegistry.RegisterSingleton<ISiteFormService, SiteFormService>();
            containerRegistry.RegisterSingleton<ISiteFormSyncService, SiteFormSyncService>();
            containerRegistry.RegisterSingleton<ISiteFormQuestionService, SiteFormQuestionService>();
            containerRegistry.RegisterSingleton<ISiteFormInstanceService, SiteFormInstanceService>();
            containerRegistry.RegisterSingleton<ISiteFormInstanceSignatureService, SiteFormInstanceSignatureService>();
            containerRegistry.RegisterSingleton<ISiteFormInstanceAnswerService, SiteFormInstanceAnswerService>();
            containerRegistry.RegisterSingleton<ISiteFormInstanceAnswerPhotoService, SiteFormInstanceAnswerPhotoService>();
            containerRegistry.RegisterSingleton<ISiteFormInstanceAnswerSignatureService, SiteFormInstanceAnswerSignatureService>();
            containerRegistry.RegisterSingleton<IEmailService, EmailService>();
            containerRegistry.RegisterSingleton<IEmailSendService, EmailSendService>();
            containerRegistry.RegisterSingleton<IDistributionListService, DistributionListService>();

            // Registered without a name, so its navigation name is its type name, NavigationPage,
            // which is the first segment of the start-up URI.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            // The string is the segment a navigation URI uses for this page; NavigateAsync calls
            // must pass this name, not the class name.
            containerRegistry.RegisterForNavigation<MenuPage>("Menu");
            containerRegistry.RegisterForNavigation<LoginPage>("Login");
            containerRegistry.RegisterForNavigation<ForgotPasswordPage>("ForgotPassword");
            containerRegistry.RegisterForNavigation<PinLoginPage>("PinLogin");
            containerRegistry.RegisterForNavigation<PinSetupPage>("PinSetup");
            containerRegistry.RegisterForNavigation<ProjectsPage>("Projects");
            containerRegistry.RegisterForNavigation<SyncPage>("Sync");
            containerRegistry.RegisterForNavigation<SitePackListPage>("SitePackList");
            containerRegistry.RegisterForNavigation<PdfPage>("Pdf");
            containerRegistry.RegisterForNavigation<PhotoPage>("Photo");
            containerRegistry.RegisterForNavigation<PhotoViewPage>("PhotoView");
            containerRegistry.RegisterForNavigation<TaskBriefsPage>("TaskBriefs");
            containerRegistry.RegisterForNavigation<TaskBriefPage>("TaskBrief");
            containerRegistry.RegisterForNavigation<TaskBriefCompletePage>("TaskBriefComplete");
            containerRegistry.RegisterForNavigation<TaskBriefCompleteListPage>("TaskBriefCompleteList");
            // The name differs from the class: callers open CompletedBySignaturePage as
            // CompletedBy.
            containerRegistry.RegisterForNavigation<CompletedBySignaturePage>("CompletedBy");
            containerRegistry.RegisterForNavigation<DailyRiskAssessmentListPage>("DailyRiskAssessmentList");
            containerRegistry.RegisterForNavigation<DailyRiskAssessmentPage>("DailyRiskAssessment");
            // Registered as SiteDetails, not under its longer class name.
            containerRegistry.RegisterForNavigation<SiteDetailsandActivitiesPage>("SiteDetails");
            containerRegistry.RegisterForNavigation<DailyRiskAssessmentPartAPage>("DailyRiskAssessmentPartA");
            containerRegistry.RegisterForNavigation<DailyRiskAssessmentPartBPage>("DailyRiskAssessmentPartB");
            containerRegistry.RegisterForNavigation<ActivitiesPage>("Activities");
            containerRegistry.RegisterForNavigation<ActivityPage>("Activity");
            containerRegistry.RegisterForNavigation<ApplicableHazardsPage>("ApplicableHazards");
            containerRegistry.RegisterForNavigation<AddHazardsPage>("AddHazards");
            containerRegistry.RegisterForNavigation<ControlMeasuresPage>("ControlMeasures");
            containerRegistry.RegisterForNavigation<QuestionsPage>("Questions");
            containerRegistry.RegisterForNavigation<ImagePage>("Image");
            containerRegistry.RegisterForNavigation<DeliveriesPage>("Deliveries");
            containerRegistry.RegisterForNavigation<DeliveryPage>("Delivery");
            containerRegistry.RegisterForNavigation<EmergencyArrangementsPage>("EmergencyArrangements");
            containerRegistry.RegisterForNavigation<SignaturesPage>("Signatures");
            containerRegistry.RegisterForNavigation<SignaturePage>("Signature");
            containerRegistry.RegisterForNavigation<SiteReportListPage>("SiteReportList");
            containerRegistry.RegisterForNavigation<SiteReportPage>("SiteReport");
            containerRegistry.RegisterForNavigation<SiteReportQuestionsPage>("SiteReportQuestions");
            containerRegistry.RegisterForNavigation<SiteReportActivityInstancesPage>("SiteReportActivityInstances");
            containerRegistry.RegisterForNavigation<SiteReportActivityInstancePage>("SiteReportActivityInstance");
            containerRegistry.RegisterForNavigation<AddSiteReportActivityPage>("AddSiteReportActivity");
            containerRegistry.RegisterForNavigation<SiteReportCloseCallsPage>("SiteReportCloseCalls");
            containerRegistry.RegisterForNavigation<SiteReportCloseCallPage>("SiteReportCloseCall");
            containerRegistry.RegisterForNavigation<SiteReportNotesPage>("SiteReportNotes");
            containerRegistry.RegisterForNavigation<SiteReportNotePage>("SiteReportNote");
            containerRegistry.RegisterForNavigation<SiteReportResourcesPage>("SiteReportResources");
            containerRegistry.RegisterForNavigation<SiteReportResourcePage>("SiteReportResource");
            containerRegistry.RegisterForNavigation<SiteReportSnagsPage>("SiteReportSnags");
            containerRegistry.RegisterForNavigation<SiteReportSnagPage>("SiteReportSnag");
            containerRegistry.RegisterForNavigation<SiteReportSubmitPage>("SiteReportSubmit");
            containerRegistry.RegisterForNavigation<OpenSnagsPage>("OpenSnags");
            containerRegistry.RegisterForNavigation<CloseSnagPage>("CloseSnag");
            containerRegistry.RegisterForNavigation<CloseSnagSignaturePage>("CloseSnagSignature");
            containerRegistry.RegisterForNavigation<SiteFormInstancesPage>("SiteFormInstances");
            containerRegistry.RegisterForNavigation<AddSiteFormPage>("AddSiteForm");
            containerRegistry.RegisterForNavigation<SiteFormInstancePage>("SiteFormInstance");
            containerRegistry.RegisterForNavigation<SiteFormInstanceSignaturesPage>("SiteFormInstanceSignatures");
            containerRegistry.RegisterForNavigation<SiteFormInstanceSignaturePage>("SiteFormInstanceSignature");
            // EmailListPage is reached as Emails, not EmailList.
            containerRegistry.RegisterForNavigation<EmailListPage>("Emails");
            containerRegistry.RegisterForNavigation<AddEmailPage>("AddEmail");
        }
    }
}
