/*
 * Declares three logins: email and password, and two that take a stored User with a PIN, the
 * offline one returning a bool and the other a LoginError.
 */
using VelneTia.Mobile.Constants;
using System;
using System.Threading.Tasks;
using VelneTia.Mobile.Models;

namespace VelneTia.Mobile.Services
{
    public interface IAuthenticationService
    {
        Task<LoginError> AuthenticateUser(string email, string password);
        Task<bool> AuthenticateUserOffline(User user, string pin);
        Task<LoginError> AuthenticateUser(User currentUser, string pin);
    }
}
