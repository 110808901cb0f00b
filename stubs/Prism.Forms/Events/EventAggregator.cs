// Stand-in for Prism.Events (IEventAggregator, PubSubEvent<T>), written from the app's calls: the app takes an
// IEventAggregator by constructor injection and derives its events from PubSubEvent<T>.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : new();
    }

    /// <summary>Hands out one instance of each event type for the life of the aggregator.</summary>
    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, object> _events = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    _events[typeof(TEventType)] = existing;
                }

                return (TEventType)existing;
            }
        }
    }

    public class PubSubEvent<TPayload>
    {
    }
}
