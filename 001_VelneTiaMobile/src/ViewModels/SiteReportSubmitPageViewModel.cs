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

    /// <summary>
    /// Signs and submits a site report. The report arrives as the "SiteReport" navigation
    /// parameter, and the view supplies the delegate that reads the drawn signature.
    /// </summary>
    public class SiteReportSubmitPageViewModel : ViewModelBase
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly IUserService _userService;
        private readonly ISiteReportService _siteReportService;

        private string _firstName;
        private string _surname;

        public SiteReportSubmitPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            ISiteReportService siteReportService,
            IUserService userService,
            IPageDialogService pageDialogService)
            : base(navigationService, eventAggregator)
        {
            Title = "Signature";
            _pageDialogService = pageDialogService;
            _userService = userService;
            _siteReportService = siteReportService;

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

        private SiteReport SiteReport { get; set; }

        private async void Complete()
        {
            // A second tap is ignored while the confirm dialog or the send is still pending.
            if (this.IsBusy)
            {
                return;
            }

            this.IsBusy = true;

            var result = await _pageDialogService.DisplayAlertAsync("Submit", "Do you wish to submit this document? ", "Yes", "No");

            if (result)
            {
                // The signature is stored on the report before it is sent, because the send reads
                // the report back from storage.
                this.Signature = await this.SignatureFromStream();
                this.SiteReport.Signature = this.Signature;

                await this._siteReportService.UpdateSiteReport(this.SiteReport);
                await this._siteReportService.SendSiteReport(this.SiteReport.LocalId);

                await _navigationService.GoBackToRootAsync();
            }

            this.IsBusy = false;
        }

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Without a "SiteReport" parameter the report is left as it was and the current user
            // is not looked up.
            if (!parameters.TryGetValue("SiteReport", out SiteReport siteReport))
            {
                return;
            }

            this.SiteReport = siteReport;

            await this.InitialiseCompletedBy();
        }

        /// <summary>
        /// Prefills the signer's name from the current user. With no user the names keep their
        /// previous values.
        /// </summary>
        private async Task InitialiseCompletedBy()
        {
            var user = await this._userService.GetCurrentUser();

            if (user == null)
            {
                return;
            }

            this.FirstName = user.FirstName;
            this.Surname = user.Surname;
        }
    }
}
