/*
 * Groups recipients into three lists: individual emails, projects and distribution lists. Projects
 * and distribution lists are referenced only by id.
 */
using System.Collections.Generic;

namespace VelneTia.ViewModels
{
    public class RecipientTypeViewModel
    {
        public List<EmailRecipientViewModel> Emails { get; set; }
        public List<ProjectRecipientViewModel> Projects { get; set; }
        public List<DistributionListRecipientViewModel> DistributionLists { get; set; }
    }
    public class EmailRecipientViewModel
    {
        /// <summary>
        /// Nullable, so an email recipient can be given by name and address alone, without an id.
        /// </summary>
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
    }
    public class DistributionListRecipientViewModel
    {
        public int Id { get; set; }
    }
    public class ProjectRecipientViewModel
    {
        public int Id { get; set; }
    }
}
