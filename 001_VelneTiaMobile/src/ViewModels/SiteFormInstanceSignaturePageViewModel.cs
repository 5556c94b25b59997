using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    /// <summary>
    /// Adds one named signature to a submitted site form; the instance id comes in as a navigation
    /// parameter and goes back with the saved signature.
    /// </summary>
    public class SiteFormInstanceSignaturePageViewModel : ViewModelBase
    {
        private IPageDialogService _pageDialogService { get; }
        private ISiteFormService _siteFormService { get; }

        public int SiteFormInstanceId { get; set; }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        /// <summary>
        /// Set by the page while it is shown; returns the pad's image, or null when nothing was
        /// drawn.
        /// </summary>
        public Func<Task<byte[]>> SignatureFromStream { get; set; }
        /// <summary>
        /// Set by the page while it is shown; clears the pad.
        /// </summary>
        public Action ClearSignature { get; set; }
        public byte[] Signature { get; set; }

        public DelegateCommand AddCommand { get; }

        public SiteFormInstanceSignaturePageViewModel(INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            ISiteFormService siteFormService)
            : base(navigationService, eventAggregator)
        {
            Title = "Signature";

            _pageDialogService = pageDialogService;
            _siteFormService = siteFormService;

            AddCommand = new DelegateCommand(Add, CanExecute);
        }

        /// <summary>
        /// A non-blank name and a drawn signature are both needed; the signature list is then shown
        /// again with the id, which reloads it.
        /// </summary>
        private async void Add()
        {
            IsBusy = true;

            Signature = await SignatureFromStream();

            if (string.IsNullOrWhiteSpace(Name) || Signature == null || Signature.Length == 0)
            {
                await _pageDialogService.DisplayAlertAsync("Signature", "Please enter a name and signature.", "OK");
                IsBusy = false;
                return;
            }

            await _siteFormService.AddSiteFormInstanceSignature(new SiteFormInstanceSignature
            {
                InstanceId = SiteFormInstanceId,
                Name = Name,
                Signature = Signature
            });

            var parameters = new NavigationParameters { { "SiteFormInstanceId", SiteFormInstanceId } };
            await _navigationService.GoBackAsync(parameters);

            IsBusy = false;
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters.TryGetValue<int>("SiteFormInstanceId", out int siteFormInstanceId))
            {
                SiteFormInstanceId = siteFormInstanceId;
            }
        }
    }
}
