namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// Site report activity table; no column beyond the key is used yet.
    /// </summary>
    public class SiteReportActivity : Base
    {
    }
}
