/*
 * Extends BaseViewModel with a change type and a details text for history records.
 */
namespace VelneTia.ViewModels
{
    public class BaseHistoryViewModel : BaseViewModel
    {
        public string ChangeType { get; set; }
        public string Details { get; set; }
    }
}
