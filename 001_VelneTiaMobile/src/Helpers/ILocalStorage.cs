namespace VelneTia.Mobile.Helpers
{
    /// <summary>
    /// Device storage: the folder of the SQLite file, and files saved for the PDF viewer.
    /// </summary>
    public interface ILocalStorage
    {
        void Save(string name, byte[] data);
        string GetLocalFilePath(string fileName);
    }
}
