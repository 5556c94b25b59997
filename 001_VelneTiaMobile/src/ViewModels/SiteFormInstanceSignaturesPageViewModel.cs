/*
 * Keeps the signature list of one site form instance in step with the service, and lets the form
 * be sent only once a required count is met. OnNavigatedTo takes the instance id, and the required
 * count when present, then reloads the list. The add command hands the id to the signature page,
 * whose return with the id triggers another reload. Deleting confirms, deletes and reloads. Each
 * reload replaces the whole collection, which is what drives the empty-list overlay.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System.Collections.ObjectModel;
using System.Linq;

namespace VelneTia.Mobile.ViewModels
{
    /// <summary>
    /// Lists the signatures given on a submitted site form. Tapping a cross offers to delete one;
    /// completing needs the number of signatures the form requires and then sends the form.
    /// </summary>
    public class SiteFormInstanceSignaturesPageViewModel : ViewModelBase
    {
        private IPageDialogService _pageDialogService { get; }
        private ISiteFormService _siteFormService { get; }

        public int SiteFormInstanceId { get; set; }
        /// <summary>
        /// Stays 0 when no count is passed, in which case Complete accepts an empty list.
        /// </summary>
        public int SignaturesRequired { get; set; }

        private ObservableCollection<SiteFormInstanceSignature> _siteFormInstanceSignatures;
        public ObservableCollection<SiteFormInstanceSignature> SiteFormInstanceSignatures
        {
            get { return _siteFormInstanceSignatures; }
            set { SetProperty(ref _siteFormInstanceSignatures, value); }
        }

        private bool _showOverlay;
        public bool ShowOverlay
        {
            get { return _showOverlay; }
            set { SetProperty(ref _showOverlay, value); }
        }

        private string _overlayText;
        public string OverlayText
        {
            get { return _overlayText; }
            set { SetProperty(ref _overlayText, value); }
        }

        public DelegateCommand<object> SiteFormInstanceSignatureSelectedCommand { get; }
        public DelegateCommand RefreshSiteFormInstanceSignaturesCommand { get; }

        public DelegateCommand AddCommand { get; }
        public DelegateCommand CompleteCommand { get; }

        public SiteFormInstanceSignaturesPageViewModel(INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            ISiteFormService siteFormService)
            : base(navigationService, eventAggregator)
        {
            Title = "Signature List";

            _pageDialogService = pageDialogService;
            _siteFormService = siteFormService;

            // Unlike the other commands, this one has no CanExecute predicate, so the handler
            // checks it itself.
            SiteFormInstanceSignatureSelectedCommand = new DelegateCommand<object>(SiteFormInstanceSignatureSelected);
            RefreshSiteFormInstanceSignaturesCommand = new DelegateCommand(RefreshSiteFormInstanceSignatures, CanExecute);
            AddCommand = new DelegateCommand(Add, CanExecute);
            CompleteCommand = new DelegateCommand(Complete, CanExecute);
        }

        #region Commands

        private async void SiteFormInstanceSignatureSelected(object item)
        {
            // Ignores anything that is not a signature, and taps while CanExecute is false, since
            // the command itself is not gated.
            if (!(item is SiteFormInstanceSignature signature) || !CanExecute())
            {
                return;
            }

            IsBusy = true;

            if (await _pageDialogService.DisplayAlertAsync("Delete", "Do you wish to delete this signature?", "Yes", "No"))
            {
                await _siteFormService.DeleteSiteFormInstanceSignature(signature);

                // Re-reads from the service instead of removing the item locally, so the overlay
                // and the count follow what is stored.
                RefreshSiteFormInstanceSignatures();
            }

            IsBusy = false;
        }

        private async void Add()
        {
            IsBusy = true;

            var parameters = new NavigationParameters { { "SiteFormInstanceId", SiteFormInstanceId } };
            await _navigationService.NavigateAsync("SiteFormInstanceSignature", parameters);

            IsBusy = false;
        }

        /// <summary>
        /// Sends the form once it holds the required number of signatures (answers were saved and
        /// the instance completed on submit), then goes back to the form list.
        /// </summary>
        private async void Complete()
        {
            // A list not yet loaded counts as zero signatures.
            var count = SiteFormInstanceSignatures?.Count ?? 0;

            // With SignaturesRequired 2 and one signature loaded, 1 < 2 shows the alert and
            // nothing is sent; with two loaded it goes on.
            if (count < SignaturesRequired)
            {
                await _pageDialogService.DisplayAlertAsync("Signatures", $"This form requires {SignaturesRequired} signature(s).", "OK");
                return;
            }

            IsBusy = true;

            await _siteFormService.SendSiteFormInstance(SiteFormInstanceId);
            await _navigationService.GoBackAsync();

            IsBusy = false;
        }

        #endregion Commands

        /// <summary>
        /// Runs on arrival from the form (id and number required) and when the signature page goes
        /// back here with the id, so the list is refreshed after each signature.
        /// </summary>
        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The overlay prompt is only rewritten when a count arrives, so a return from the
            // signature page, which carries only the id, keeps it.
            if (parameters.TryGetValue<int>("SiteFormSignaturesRequired", out int signaturesRequired))
            {
                SignaturesRequired = signaturesRequired;
                OverlayText = $"Please add {SignaturesRequired} signature(s)...";
            }

            // Without an id there is nothing to load, and the previous list stays.
            if (!parameters.TryGetValue<int>("SiteFormInstanceId", out int siteFormInstanceId))
            {
                return;
            }

            SiteFormInstanceId = siteFormInstanceId;

            RefreshSiteFormInstanceSignatures();
        }

        private async void RefreshSiteFormInstanceSignatures()
        {
            IsBusy = true;

            var signatures = await _siteFormService.GetSiteFormInstanceSignatures(SiteFormInstanceId);
            // A new collection is assigned rather than the old one being changed, so the setter
            // raises the change that OnPropertyChanged uses to update ShowOverlay.
            SiteFormInstanceSignatures = new ObservableCollection<SiteFormInstanceSignature>(signatures);

            IsBusy = false;
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == nameof(SiteFormInstanceSignatures))
            {
                // The overlay shows for a null or empty list, for example after the last signature
                // is deleted.
                ShowOverlay = SiteFormInstanceSignatures == null || !SiteFormInstanceSignatures.Any();
            }
        }
    }
}
