/*
 * Adds file location fields to BaseViewModel: a storage path, a folder path and a file name.
 */
namespace VelneTia.ViewModels
{
    public class BaseFileViewModel : BaseViewModel
    {
        public string AzureStoragePath { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
    }
}
