namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A site synced from the server.
    /// </summary>
    public class Site : Base
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
