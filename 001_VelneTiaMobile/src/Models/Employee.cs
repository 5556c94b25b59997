using SQLite;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// An employee synced from the server, offered when signing briefs and risk assessments.
    /// </summary>
    public class Employee : Base
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string Cscs { get; set; }
        public string BarcodeIdentifier { get; set; }
        public bool FirstAider { get; set; }
        public bool FireWarden { get; set; }

        [Ignore]
        public string FullName => $"{FirstName} {Surname}";
    }
}
