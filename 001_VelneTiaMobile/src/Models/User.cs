namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// The signed-in user, kept for PIN login and offline use.
    /// </summary>
    public class User : Base
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string Role { get; set; }
        public int RoleId { get; set; }
        public int ProjectId { get; set; }
        /// <summary>Comma-separated project ids.</summary>
        public string AssignedProjects { get; set; }
        public string Refresh_Token { get; set; }
        public byte[] HashedPin { get; set; }
        public byte[] Salt { get; set; }
    }
}
