using Prism.Events;

namespace VelneTia.Mobile.Events
{
    /// <summary>
    /// Published when the current project changes.
    /// </summary>
    public class ProjectUpdatedEvent : PubSubEvent
    {
    }
}
