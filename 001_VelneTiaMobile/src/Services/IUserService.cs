/*
 * Declares user sign-in and PIN handling: two InitialiseUser overloads, PIN confirm, save and
 * clear, a forgot-password call by email, project selection, and reading or clearing the refresh
 * token.
 */
using VelneTia.Mobile.Models;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface IUserService
    {
        Task<bool> InitialiseUser(string email, string password);
        /// <summary>
        /// The other overload takes an email and a password instead. Both report their outcome as a
        /// bool.
        /// </summary>
        Task<bool> InitialiseUser(User user, string pin);
        Task<User> GetCurrentUser();
        Task ForgotPassword(string email);
        Task<bool> ConfirmPin(User user, string pin);
        Task UpdateUserProject(int projectId);
        Task<bool> SaveNewPin(User user, string pin);
        Task<bool> ClearPin(User user);
        Task<bool> ClearRefreshToken();
        Task<string> GetRefreshToken();
    }
}
