namespace VelneTia.Mobile.Enums
{
    /// <summary>
    /// Kind of document being emailed.
    /// </summary>
    public enum EmailFormType
    {
        SiteReport,
        SiteForm
    }
}
