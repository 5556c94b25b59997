using Prism.Events;

namespace VelneTia.Mobile.Events
{
    /// <summary>
    /// Published as a sync starts, progresses and ends.
    /// </summary>
    public class SyncEvent : PubSubEvent<SyncPayload>
    {
    }
}
