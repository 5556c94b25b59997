namespace VelneTia.ViewModels
{
    /// <summary>
    /// A project that users, sites, briefs and reports belong to.
    /// </summary>
    public class ProjectViewModel : BaseViewModel
    {
        public string Name { get; set; }
    }
}
