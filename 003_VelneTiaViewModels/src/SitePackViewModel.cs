/*
 * Defines a stored site pack tied to a project, and the upload payload that carries the file as an
 * IFormFile together with its path and name.
 */
using Microsoft.AspNetCore.Http;

namespace VelneTia.ViewModels
{
    public class SitePackViewModel : BaseFileViewModel
    {
        public int ProjectId { get; set; }
        public ProjectViewModel Project { get; set; }
    }
    public class NewSitePackViewModel
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public int ProjectId { get; set; }
        public IFormFile FileBytes { get; set; }
    }
}
