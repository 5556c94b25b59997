/*
 * A stored signable brief with the inherited file fields, its type, an optional briefing type
 * given by id and by name, and its project.
 */
namespace VelneTia.ViewModels
{
    public class SignableBriefViewModel : BaseFileViewModel
    {
        public int SignableBriefTypeId { get; set; }
        public int? BriefingTypeId { get; set; }
        public string BriefingType { get; set; }
        public int ProjectId { get; set; }
        public ProjectViewModel Project { get; set; }
    }
}
