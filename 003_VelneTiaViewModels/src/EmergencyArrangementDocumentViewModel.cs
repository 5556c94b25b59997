/*
 * Defines a stored emergency arrangement document tied to a site, and the upload payload whose
 * file arrives as an ASP.NET Core IFormFile.
 */
using Microsoft.AspNetCore.Http;

namespace VelneTia.ViewModels
{
    public class EmergencyArrangementDocumentViewModel : BaseFileViewModel
    {
        public int SiteId { get; set; }
    }

    public class NewEmergencyArrangementDocumentViewModel
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public IFormFile FileBytes { get; set; }
        public int SiteId { get; set; }
    }
}
