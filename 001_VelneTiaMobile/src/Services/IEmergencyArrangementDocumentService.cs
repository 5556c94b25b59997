/*
 * Declares listing a site's emergency arrangement documents by site id and fetching one document's
 * bytes by its id.
 */
using VelneTia.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface IEmergencyArrangementDocumentService
    {
        Task<List<EmergencyArrangementDocumentViewModel>> GetEmergencyArrangementDocuments(int siteId);
        Task<byte[]> GetEmergencyArrangementDocumentDataFromApi(int id);
    }
}
