namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// An email distribution list synced from the server.
    /// </summary>
    public class DistributionList : Base
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
