/*
 * Carries the integer ids of the records to delete in one request.
 */
namespace VelneTia.ViewModels
{
    public class BulkDeleteViewModel
    {
        public int[] deleteIds { get; set; }
    }
}
