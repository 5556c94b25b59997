namespace VelneTia.Mobile.Helpers
{
    /// <summary>
    /// The installed app's version name and build number.
    /// </summary>
    public interface IFileHelper
    {
        string GetVersion();
        string GetBuild();
    }
}
