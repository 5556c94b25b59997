using System;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// Thrown when the stored refresh token brings no new access token: refused, so the user has to
    /// log in again, or not sent for want of a connection.
    /// </summary>
    public class UnauthorizedPinException : Exception
    {
        public UnauthorizedPinException(string message) : base(message)
        {
        }
    }
}
