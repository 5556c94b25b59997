using System;
using Prism.Events;

namespace VelneTia.Mobile.Events
{
    /// <summary>
    /// Published when an error should be shown to the user.
    /// </summary>
    public class ExceptionEvent : PubSubEvent<Exception>
    {
    }
}
