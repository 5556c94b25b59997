/*
 * Defines a work activity belonging to a site, with a name and description, and a creation payload
 * that holds the same three fields.
 */
namespace VelneTia.ViewModels
{
    public class WorkActivityViewModel : BaseViewModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int SiteId { get; set; }
    }

    public class NewWorkActivityViewModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int SiteId { get; set; }
    }
}
