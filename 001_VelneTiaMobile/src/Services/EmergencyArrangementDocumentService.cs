/*
 * Fetches a site's emergency arrangement documents, and a single document's content, from the API.
 * Both calls publish any exception as an ExceptionEvent and return an empty result instead, so on
 * failure callers get an empty list or zero bytes.
 */
using Prism.Events;
using VelneTia.Mobile.Events;
using VelneTia.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class EmergencyArrangementDocumentService : IEmergencyArrangementDocumentService
    {
        private IApiService _apiService { get; }

        private IEventAggregator _eventAggregator { get; }

        public EmergencyArrangementDocumentService(IApiService apiService, IEventAggregator eventAggregator)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
        }

        public async Task<List<EmergencyArrangementDocumentViewModel>> GetEmergencyArrangementDocuments(int siteId)
        {
            try
            {
                return await _apiService.Get<List<EmergencyArrangementDocumentViewModel>>($"EmergencyArrangementDocument/Site/{siteId}");
            }
            catch (System.Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return new List<EmergencyArrangementDocumentViewModel>();
            }
        }

        public async Task<byte[]> GetEmergencyArrangementDocumentDataFromApi(int id)
        {
            try
            {
                // The content comes back as raw bytes. On failure a zero-length array is returned,
                // which a caller can tell apart from an empty document only through the published
                // event.
                return await _apiService.GetBytes($"EmergencyArrangementDocument/ReadDocument/{id}");
            }
            catch (System.Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return new byte[0];
            }
        }
    }
}
