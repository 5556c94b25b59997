using System;

namespace VelneTia.Mobile.Exceptions
{
    /// <summary>
    /// Signals that a request to the server should be sent again.
    /// </summary>
    public class RetryRequestException : Exception
    {
        public RetryRequestException(string message) : base(message)
        {
        }
    }
}
