// Stand-in for Prism 7.0 (Prism.Core), written from the app's callers.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    /// <summary>Keeps one instance of each event type for its own lifetime.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var existing))
                {
                    existing = new TEvent();
                    _events.Add(typeof(TEvent), existing);
                }
                return (TEvent)existing;
            }
        }
    }

    /// <summary>Holds subscribers (strong references, never dropped) and runs them synchronously
    /// on the publisher's thread, over a copy taken under a lock.</summary>
    public abstract class EventBase
    {
        private readonly List<Delegate> _subscribers = new List<Delegate>();

        protected void AddSubscriber(Delegate subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (_subscribers) _subscribers.Add(subscriber);
        }

        protected Delegate[] SnapshotSubscribers()
        {
            lock (_subscribers) return _subscribers.ToArray();
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action) => AddSubscriber(action);

        public void Publish()
        {
            foreach (var d in SnapshotSubscribers()) ((Action)d)();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => AddSubscriber(action);

        public void Publish(TPayload payload)
        {
            foreach (var d in SnapshotSubscribers()) ((Action<TPayload>)d)(payload);
        }
    }
}
