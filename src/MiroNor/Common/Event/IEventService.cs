/*
 * Callback-based event service: Register pairs a filter with a handler, Deregister takes the same
 * pair, SendEvent publishes an event, and OnStatisticsChanged signals updates to Statistics.
 */
using System;

namespace MiroNor.Common.Event
{
    public interface IEventService : IDisposable
    {
        event Action OnStatisticsChanged;

        EventStatistics Statistics { get; }

        void Register(EventFilter filter, Action<Event> onEvent);

        void Deregister(EventFilter filter, Action<Event> onEvent);

        void SendEvent(Event message);
    }
}
