/*
 * Closes an open snag once it has been signed. Navigation hands in the snag, and the current
 * user's name is loaded into FirstName and Surname and written to the snag's ClosedOutBy.
 * CompleteCommand asks for confirmation, reads the signature bytes through SignatureFromStream,
 * stores them on the snag, closes it through the snag service and returns to the root page.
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

    public class CloseSnagSignaturePageViewModel : ViewModelBase
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly IUserService _userService;
        private readonly ISnagService _snagService;

        private string _firstName;
        private string _surname;

        public CloseSnagSignaturePageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            ISnagService snagService,
            IUserService userService,
            IPageDialogService pageDialogService)
            : base(navigationService, eventAggregator)
        {
            Title = "Signature";
            _pageDialogService = pageDialogService;
            _userService = userService;
            _snagService = snagService;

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

        /// <summary>
        /// Supplied from outside this class. Complete calls it without a check, so it must be
        /// assigned before the user confirms the dialog.
        /// </summary>
        public Func<Task<byte[]>> SignatureFromStream { get; set; }

        public Action ClearSignature { get; set; }

        public DelegateCommand CompleteCommand { get; }

        public byte[] Signature { get; set; }

        /// <summary>
        /// Set only by OnNavigatedTo from the "Snag" parameter. Complete and InitialiseAssessedBy
        /// both write into this same object.
        /// </summary>
        private OpenSnag Snag { get; set; }

        /// <summary>
        /// IsBusy acts as a re-entry guard: a second tap while the dialog or the close call is
        /// pending returns at once. IsBusy is cleared after both the Yes and No answers.
        /// </summary>
        private async void Complete()
        {
            if (this.IsBusy)
            {
                return;
            }

            this.IsBusy = true;

            var result = await _pageDialogService.DisplayAlertAsync("Submit", "Do you wish to submit this document? ", "Yes", "No");

            if (result)
            {
                this.Signature = await this.SignatureFromStream();
                // The signature is copied onto the snag before CloseSnag, so the snag passed to
                // the service carries it.
                this.Snag.CloseSignatureReference = this.Signature;

                await this._snagService.CloseSnag(this.Snag);

                await _navigationService.GoBackToRootAsync();
            }

            this.IsBusy = false;
        }

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Without a "Snag" parameter the method returns before the user lookup, leaving Snag
            // and the name fields as they were.
            if (!parameters.TryGetValue("Snag", out OpenSnag snag))
            {
                return;
            }

            this.Snag = snag;

            await this.InitialiseAssessedBy();
        }

        private async Task InitialiseAssessedBy()
        {
            var user = await this._userService.GetCurrentUser();

            // With no current user, FirstName, Surname and ClosedOutBy stay unchanged.
            if (user == null)
            {
                return;
            }

            this.FirstName = user.FirstName;
            this.Surname = user.Surname;
            // ClosedOutBy is the first name and surname joined by a single space.
            this.Snag.ClosedOutBy = $"{user.FirstName} {user.Surname}";
        }
    }
}
