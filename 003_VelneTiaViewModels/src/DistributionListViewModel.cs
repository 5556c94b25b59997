/*
 * A named distribution list, linked to emails through EmailDistributionListViewModel join entries.
 */
using System.Collections.Generic;

namespace VelneTia.ViewModels
{
    public class DistributionListViewModel : BaseViewModel
    {
        public string Name { get; set; }
        public virtual ICollection<EmailDistributionListViewModel> EmailDistributionLists { get; set; }
    }
}
