using Prism.Events;

namespace VelneTia.Mobile.Events
{
    /// <summary>
    /// Published when the user has to be logged out.
    /// </summary>
    public class LogoutEvent : PubSubEvent
    {
    }
}
