/*
 * Records the completing signature for either a daily risk assessment or a task brief, then sends
 * that document. OnNavigatedTo reads whichever id was passed, sets the matching flag and prefills
 * the current user's names. Complete asks for confirmation and reads the signature bytes from
 * SignatureFromStream. It then saves an EmployeeSignature carrying both ids and the names, sends
 * the flagged document and returns to the root page. IsBusy stops Complete from running twice at
 * once.
 */
namespace VelneTia.Mobile.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Navigation;
    using Prism.Services;
    using VelneTia.Mobile.Models;
    using VelneTia.Mobile.Services;

    public class CompletedBySignaturePageViewModel : ViewModelBase
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly IUserService _userService;
        private readonly ITaskBriefService _taskBriefService;
        private readonly IDailyRiskAssessmentInstanceService _dailyRiskAssessmentInstanceService;
        private readonly IEmployeeSignatureService _employeeSignatureService;

        private string _firstName;
        private string _surname;
        /// <summary>
        /// After navigation at most one of IsDailyRiskAssessment and IsTaskBrief is true, and that flag
        /// decides which document is sent.
        /// </summary>
        private int DailyRiskAssessmentId { get; set; }
        private bool IsDailyRiskAssessment { get; set; }
        private int TaskBriefId { get; set; }
        private bool IsTaskBrief { get; set; }

        public CompletedBySignaturePageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IUserService userService,
            ITaskBriefService taskBriefService,
            IDailyRiskAssessmentInstanceService dailyRiskAssessmentInstanceService,
            IPageDialogService pageDialogService,
            IEmployeeSignatureService employeeSignatureService)
            : base(navigationService, eventAggregator)
        {
            Title = "Signature";
            _pageDialogService = pageDialogService;
            _userService = userService;
            _taskBriefService = taskBriefService;
            _employeeSignatureService = employeeSignatureService;
            _dailyRiskAssessmentInstanceService = dailyRiskAssessmentInstanceService;

            CompleteCommand = new DelegateCommand(
                this.Complete,
                this.CanExecute);
        }

        public string FirstName
        {
            get => this._firstName;
            set => this.SetProperty(ref this._firstName, value);
        }

        public string Surname
        {
            get => this._surname;
            set => this.SetProperty(ref this._surname, value);
        }

        public Func<Task<byte[]>> SignatureFromStream { get; set; }

        public Action ClearSignature { get; set; }

        public DelegateCommand CompleteCommand { get; }

        public byte[] Signature { get; set; }

        /// <summary>
        /// On No, nothing is saved or sent and only IsBusy is reset. On Yes each step is awaited in
        /// turn: the signature save, then the send, then navigation.
        /// </summary>
        private async void Complete()
        {
            if (this.IsBusy)
            {
                return;
            }

            this.IsBusy = true;

            var result = await _pageDialogService.DisplayAlertAsync("Complete", "Do you wish to complete this document? ", "Yes", "No");

            if (result)
            {
                this.Signature = await this.SignatureFromStream();

                // Both ids are always filled in. The id not passed on navigation keeps its earlier
                // value, which is 0 on a fresh instance. CompletedBy is always true here.
                // FirstName and Surname are whatever the properties hold when the user confirms,
                // which need not be the prefilled names.
                var employeeSignature = new EmployeeSignature
                {
                    SignableBriefId = TaskBriefId,
                    DailyRiskAssessmentId = DailyRiskAssessmentId,
                    CompletedBy = true,
                    FirstName = FirstName,
                    Surname = Surname,
                    Signature = Signature
                };

                // The signature is stored before the document is sent, in this fixed order.
                await _employeeSignatureService.UpdateEmployeeSignature(employeeSignature);

                // If navigation passed neither id, both flags stay false. The signature is still
                // saved and the page still returns to root, but nothing is sent.
                if (IsTaskBrief)
                {
                    await this._taskBriefService.SendTaskBrief(this.TaskBriefId);
                }

                if (IsDailyRiskAssessment)
                {
                    await this._dailyRiskAssessmentInstanceService.SendDailyRiskAssessment(this.DailyRiskAssessmentId);
                }

                await _navigationService.GoBackToRootAsync();
            }

            this.IsBusy = false;
        }

        /// <summary>
        /// A flag changes only when its parameter is present. A navigation carrying neither id
        /// therefore keeps the flags from any earlier navigation.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
              // If both ids are passed, the TaskBriefId check below runs last, so the task brief
              // wins and IsDailyRiskAssessment ends false.
              if (parameters.TryGetValue("DailyRiskAssessmentId", out int id))
            {
                DailyRiskAssessmentId = id;
                IsDailyRiskAssessment = true;
                IsTaskBrief = false;
            }

            if (parameters.TryGetValue("TaskBriefId", out int taskBriefId))
            {
                TaskBriefId = taskBriefId;
                IsDailyRiskAssessment = false;
                IsTaskBrief = true;
            }

            // The user lookup runs whichever id arrived.
            await this.InitialiseAssessedBy();
        }

        private async Task InitialiseAssessedBy()
        {
            var user = await this._userService.GetCurrentUser();

            // With no current user the name fields stay empty or keep earlier values, and Complete
            // would save them as they are.
            if (user == null)
            {
                return;
            }

            this.FirstName = user.FirstName;
            this.Surname = user.Surname;
        }
    }
}
