/*
 * Shows one emergency arrangement document as an image. On navigation it reads the
 * "EmergencyArrangementDocument" parameter and uses its file name as the title. It then downloads
 * the document bytes from the API by id and exposes them as an ImageSource. Back returns to the
 * previous page.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Services;
using VelneTia.ViewModels;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneTia.Mobile.ViewModels
{
	public class ImagePageViewModel : ViewModelBase
	{
		private IEmergencyArrangementDocumentService _emergencyArrangementDocumentService { get; }

        private ImageSource _documentSource;
        public ImageSource DocumentSource
        {
            get => _documentSource;
            set => SetProperty(ref _documentSource, value);
        }

        public DelegateCommand BackCommand { get; }

		public ImagePageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IEmergencyArrangementDocumentService emergencyArrangementDocumentService) 
			: base(navigationService, eventAggregator)
		{
			_emergencyArrangementDocumentService = emergencyArrangementDocumentService;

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

            // The factory builds a new MemoryStream over the same byte array each time the image
            // source asks for a stream, so an already-read stream is never reused.
            DocumentSource = ImageSource.FromStream(() => new MemoryStream(documentBytes));

            IsBusy = false;
        }

		public async override void OnNavigatedTo(NavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

            // If the parameter is missing, the variable stays null, and the page keeps its default
            // title and shows no image.
            parameters.TryGetValue("EmergencyArrangementDocument", out EmergencyArrangementDocumentViewModel emergencyArrangementDocument);

            if (emergencyArrangementDocument != null)
            {
                Title = emergencyArrangementDocument.FileName;

                await InitialiseEmergencyArrangementDocument(emergencyArrangementDocument);
            }
        }
    }
}
