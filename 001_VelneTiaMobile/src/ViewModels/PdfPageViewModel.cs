/*
 * Prepares a PDF for viewing by saving its bytes to local storage under a cleaned file name, which
 * FileName then exposes. On navigation it takes an "EmergencyArrangementDocument" parameter, or a
 * "SitePackDocument" parameter when the first is absent. Emergency arrangement documents are
 * always fetched from the API. Site pack documents come from the offline file store when marked
 * downloaded, and from the API otherwise. Both paths set the title to the original file name and
 * clean the name the same way before saving.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Services;
using VelneTia.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
	public class PdfPageViewModel : ViewModelBase
	{
		private IEmergencyArrangementDocumentService _emergencyArrangementDocumentService { get; }
		private ISitePackService _sitePackService { get; }
        private ISitePackOfflineFileService _sitePackOfflineFileService { get; }

        private ILocalStorage _localStorage { get; }

		private string _fileName;
		public string FileName
		{
			get => _fileName;
			set => SetProperty(ref _fileName, value);
		}

		public DelegateCommand BackCommand { get; }

		public PdfPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IEmergencyArrangementDocumentService emergencyArrangementDocumentService,
			ILocalStorage localStorage, ISitePackService sitePackService, ISitePackOfflineFileService sitePackOfflineFileService)
			: base(navigationService, eventAggregator)
		{
            _emergencyArrangementDocumentService = emergencyArrangementDocumentService;
			_sitePackService = sitePackService;

            _localStorage = localStorage;

            _sitePackOfflineFileService = sitePackOfflineFileService;

            BackCommand = new DelegateCommand(Back, CanExecute);
		}

        private async void Back()
        {
            IsBusy = true;

            await _navigationService.GoBackAsync();

            IsBusy = false;
        }

        private async Task InitialiseEmergencyArrangementDocument(EmergencyArrangementDocumentViewModel emergencyArrangementDocument)
        {
            IsBusy = true;

            var documentBytes = await _emergencyArrangementDocumentService.GetEmergencyArrangementDocumentDataFromApi(emergencyArrangementDocument.Id);

            // Lower-cases the name, turns spaces, slashes and colons into hyphens and ends it in one
            // ".pdf", as for site pack documents, e.g. "Fire Plan" becomes "fire-plan.pdf".
            FileName = emergencyArrangementDocument.FileName.ToLower().Replace(' ', '-').Replace('/', '-').Replace(':', '-').Replace(".pdf", "") + ".pdf";

			_localStorage.Save(FileName, documentBytes);

            IsBusy = false;
        }

		private async Task InitialiseSitePackDocument(SitePackDocumentViewModel sitePackDocument)
		{
			IsBusy = true;

			// Starts as an empty array, so a document marked downloaded with no offline record is
			// saved as zero bytes rather than fetched from the API.
			byte[] data = new byte[] { };

            if (sitePackDocument.Downloaded)
            {
                var offlineFile = await _sitePackOfflineFileService.GetById(sitePackDocument.Id);

                if (offlineFile != null)
                    data = offlineFile.Document;
            }
            else
                data = await _sitePackService.GetSitePackDataFromApi(sitePackDocument.Id);

			// Same cleaning as for emergency documents: "Site Map/Level 1.PDF" lowers to "site
			// map/level 1.pdf", becomes "site-map-level-1" and ends as "site-map-level-1.pdf".
			// Every ".pdf" is removed, so "a.pdf.pdf" also becomes "a.pdf".
			FileName = sitePackDocument.FileName.ToLower().Replace(' ', '-').Replace('/', '-').Replace(':', '-').Replace(".pdf", "") + ".pdf";

			_localStorage.Save(FileName, data);

			IsBusy = false;
		}

		public async override void OnNavigatedTo(NavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

            parameters.TryGetValue("EmergencyArrangementDocument", out EmergencyArrangementDocumentViewModel emergencyArrangementDocument);
			parameters.TryGetValue("SitePackDocument", out SitePackDocumentViewModel sitePackDocument);

            // The emergency arrangement parameter wins when both are present; with neither,
            // nothing is saved and the title is unchanged.
            if (emergencyArrangementDocument != null)
            {
                Title = emergencyArrangementDocument.FileName;

                await InitialiseEmergencyArrangementDocument(emergencyArrangementDocument);
            }
            else if (sitePackDocument != null)
            {
				Title = sitePackDocument.FileName;

				await InitialiseSitePackDocument(sitePackDocument);
            }
        }
    }
}
