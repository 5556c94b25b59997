/*
 * Request to move the file with the given id to a new path.
 */
namespace VelneTia.ViewModels
{
    public class MoveFileViewModel
    {
        public int id { get; set; }
        public string newPath { get; set; }
    }
}
