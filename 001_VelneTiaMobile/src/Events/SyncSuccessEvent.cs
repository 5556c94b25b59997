using Prism.Events;

namespace VelneTia.Mobile.Events
{
    /// <summary>
    /// Published after a successful call to the server.
    /// </summary>
    public class SyncSuccessEvent : PubSubEvent
    {
    }
}
