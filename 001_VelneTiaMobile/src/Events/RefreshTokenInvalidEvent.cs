using System;
using Prism.Events;

namespace VelneTia.Mobile.Events
{
    /// <summary>
    /// Published when the session has expired and the user has to log in again.
    /// </summary>
    public class RefreshTokenInvalidEvent : PubSubEvent<Exception>
    {
    }
}
