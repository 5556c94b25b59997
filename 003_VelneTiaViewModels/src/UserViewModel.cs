using System.Collections.Generic;

namespace VelneTia.ViewModels
{
    /// <summary>
    /// A signed-in user as the identity server knows it; Id is the user's GUID as text and
    /// Projects the ids of the projects assigned to the user.
    /// </summary>
    public class UserViewModel
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string Role { get; set; }
        public IEnumerable<int> Projects { get; set; }
    }
}
