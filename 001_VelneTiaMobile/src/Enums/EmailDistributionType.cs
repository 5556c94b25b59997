namespace VelneTia.Mobile.Enums
{
    /// <summary>
    /// Kind of recipient picked when emailing a report or form.
    /// </summary>
    public enum EmailDistributionType
    {
        NewEmail,
        Email,
        DistributionList,
        Project
    }
}
