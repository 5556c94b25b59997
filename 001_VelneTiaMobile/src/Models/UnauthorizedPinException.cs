using System;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// Thrown when the stored refresh token is refused, so the user has to log in again.
    /// </summary>
    public class UnauthorizedPinException : Exception
    {
        public UnauthorizedPinException(string message) : base(message)
        {
        }
    }
}
