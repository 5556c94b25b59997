/*
 * Defines a named email address with its distribution list links, and an import payload that
 * carries raw CSV text as one string.
 */
using System.Collections.Generic;

namespace VelneTia.ViewModels
{
    public class EmailViewModel : BaseViewModel
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public virtual ICollection<EmailDistributionListViewModel> EmailDistributionLists { get; set; }
    }

    public class EmailImportViewModel
    {
        public string csv { get; set; }
    }
}
