using System;

namespace VelneTia.Mobile.Exceptions
{
    /// <summary>
    /// Thrown when the server refuses the email and password.
    /// </summary>
    public class InvalidLoginInformationException : Exception
    {
        public InvalidLoginInformationException(string message) : base(message)
        {
        }
    }
}
