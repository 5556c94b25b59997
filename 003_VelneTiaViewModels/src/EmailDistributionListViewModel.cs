/*
 * Join entry that links one email to one distribution list, both by ids and by navigation
 * properties on each side.
 */
namespace VelneTia.ViewModels
{
    public class EmailDistributionListViewModel : BaseViewModel
    {
        public int DistributionListId { get; set; }
        public int EmailId { get; set; }
        public virtual DistributionListViewModel DistributionList { get; set; }
        public virtual EmailViewModel Email { get; set; }
    }
}
