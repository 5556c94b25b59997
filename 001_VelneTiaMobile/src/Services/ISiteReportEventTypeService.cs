/*
 * Declares reading the SiteReportEventType list and a parameterless sync call that returns no
 * data.
 */
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISiteReportEventTypeService
    {
        Task<List<SiteReportEventType>> GetEventTypes();
        Task SyncEventTypes();
    }
}
