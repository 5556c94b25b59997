/*
 * Declares a service contract with no members, so implementing it requires nothing.
 */
using VelneTia.Mobile.Models;
using VelneTia.ViewModels.Pva;

namespace VelneTia.Mobile.Services
{
    public interface ISiteReportActivityService
    {

    }
}
