namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// An email contact synced from the server.
    /// </summary>
    public class EmailAddress : Base
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
    }
}
