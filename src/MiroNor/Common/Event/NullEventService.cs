/*
 * Implements IEventService with no effect: registrations, deregistrations, sends and handler
 * subscriptions are all ignored.
 */
using System;

namespace MiroNor.Common.Event {
    public sealed class NullEventService : IEventService {

        event Action IEventService.OnStatisticsChanged {
            add { }
            remove { }
        }

        EventStatistics IEventService.Statistics {
            // Returns a fresh instance each time, always with both counts at zero.
            get { return new EventStatistics(); }
        }

        void IEventService.Register(EventFilter filter, Action<Event> onEvent) { }

        void IEventService.Deregister(EventFilter filter, Action<Event> onEvent) { }

        void IEventService.SendEvent(Event message) { }

        void IDisposable.Dispose() { }
    }
}
