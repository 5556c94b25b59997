/*
 * Upload payload for a signable brief: the inherited file fields, an IFormFile upload, a brief
 * type id, a project and an optional briefing type.
 */
using Microsoft.AspNetCore.Http;

namespace VelneTia.ViewModels
{
    public class NewSignableBriefViewModel : BaseFileViewModel
    {
        public IFormFile FileBytes { get; set; }
        public int SignableBriefTypeId { get; set; }
        public int ProjectId { get; set; }
        public int? BriefingTypeId { get; set; }
        public ProjectViewModel Project { get; set; }
    }
}
