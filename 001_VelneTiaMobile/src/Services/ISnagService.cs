/*
 * Declares OpenSnag work: reading all or pending snags, updating one, syncing, sending the pending
 * ones, and fetching an image's bytes by id.
 */
using VelneTia.Mobile.Models;
using VelneTia.ViewModels.SiteReport;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISnagService
    {
        /// <summary>
        /// Closing takes an OpenSnag but returns a SiteReportSnagsViewModel.
        /// </summary>
        Task<SiteReportSnagsViewModel> CloseSnag(OpenSnag snag);
        Task<byte[]> GetSnagImage(int id);
        Task SyncOpenSnags();
        Task<List<OpenSnag>> GetOpenSnags();
        Task UpdateSnag(OpenSnag snag);
        Task<List<OpenSnag>> GetPendingOpenSnags();
        Task SendPendingOpenSnags();
    }
}
