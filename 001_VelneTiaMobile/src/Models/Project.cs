namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A project synced from the server.
    /// </summary>
    public class Project : Base
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
