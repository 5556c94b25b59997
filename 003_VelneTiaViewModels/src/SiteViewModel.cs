namespace VelneTia.ViewModels
{
    /// <summary>
    /// A site that a daily risk assessment is made for.
    /// </summary>
    public class SiteViewModel : BaseViewModel
    {
        public string Name { get; set; }
    }
}
