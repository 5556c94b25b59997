namespace VelneTia.Mobile.Constants
{
    /// <summary>
    /// The kinds of data whose last sync time is kept. Stored as its integer in LastSync.Type,
    /// so existing values must not be renumbered.
    /// </summary>
    public enum LastSyncType
    {
        SiteReportEventType = 0,
        SiteForm = 1,
        SiteReportQuestion = 2,
        OpenSnag = 3,
        Site = 4,
        Emails = 5,
        DistributionLists = 6,
        TaskBrief = 7
    }
}
