/*
 * Request to rename a file by id, optionally also setting its signable type and briefing type.
 */
namespace VelneTia.ViewModels
{
    public class RenameFileViewModel
    {
        public int id { get; set; }
        public string newName { get; set; }
        public int? signableType { get; set; }
        public int? briefingTypeId { get; set; }
    }
}
