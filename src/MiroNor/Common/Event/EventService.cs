/*
 * Routes events to registered listeners. SendEvent freezes the event, asks the filter collection
 * which listeners match, and passes a Mailing to the dispatcher, whose error and completion
 * callbacks come back into this class. Counts live in an immutable EventStatistics that is
 * replaced on each update, and every replacement raises OnStatisticsChanged.
 */
using System;
using System.Linq;
using System.Threading;

using MiroNor.Common.Log;

namespace MiroNor.Common.Event {
    public sealed class EventService : IEventService {
        private readonly IEventFilterCollection<Action<Event>> _filters;
        private readonly IEventDispatcher _dispatcher;
        private readonly ILogContext _log;

        public static readonly IEventService Null = new NullEventService(); 

        public EventService(ILogContextFactory logFactory) : this(EventDispatcher.Default, logFactory) { }

        public EventService(IEventDispatcher dispatcher, ILogContextFactory logFactory) : this(EventFilterCollection.Default(), dispatcher, logFactory) { }

        public EventService(IEventFilterCollection<Action<Event>> filters, IEventDispatcher dispatcher, ILogContextFactory logFactory) {
            if (logFactory == null) 
                throw new ArgumentNullException("logFactory");
            if (dispatcher == null) 
                throw new ArgumentNullException("dispatcher");

            _filters = filters;
            _dispatcher = dispatcher;
            _log = logFactory.Create("event_service");

            if (_log == null)
                throw new ArgumentException("The log factory created a null log context.", "logFactory");
        }

        private EventStatistics _stats = new EventStatistics();

        public event Action OnStatisticsChanged = () => { };
        public EventStatistics Statistics {
            get { return Volatile.Read(ref _stats); }
        }

        /// <summary>
        /// A null listener or the Nothing filter is ignored, and a null filter means Everything.
        /// </summary>
        public void Register(EventFilter filter, Action<Event> onEvent) {
            if (onEvent == null || Object.Equals(filter, EventFilter.Nothing))
                return;

            if (filter == null) {
                filter = EventFilter.Everything;
            }

            _filters.Add(filter, onEvent);
            _log.LogDiagRegister(filter);
        }

        /// <summary>
        /// With a null filter the filter-less Remove overload is used, and the log entry still
        /// reports Everything, matching Register.
        /// </summary>
        public void Deregister(EventFilter filter, Action<Event> onEvent) {
            if (onEvent == null || Object.Equals(filter, EventFilter.Nothing))
                return;

            if (filter == null) {
                _filters.Remove(onEvent);
            } else {
                _filters.Remove(filter, onEvent);
            }
            _log.LogDiagDeregister(filter ?? EventFilter.Everything);
        }

        public void SendEvent(Event message) {
            message = message.AsImmutable();

            // Counted as received before filtering, so events that match no listener still raise
            // ReceivedEvents.
            UpdateStatistics(stats => stats.Add(receivedEvents: 1));
            _log.LogDiagSendingEvent(message);

            // Materialized once, so the count check and the Mailing see the same listeners.
            var listeners = _filters.Filter(message).ToList();

            var mailing = new Mailing(
                message,
                listeners,
                this.OnSentEventError,
                this.OnSentEventCompleted);

            // With no listener the dispatcher is skipped and completion is reported with 0, which
            // logs the event but leaves SentEvents unchanged.
            if (listeners.Count == 0) {
                OnSentEventCompleted(mailing, 0);
                return;
            }

            _dispatcher.Dispatch(mailing);
        }

        private void OnSentEventError(Mailing mailing, Exception error) {
            _log.WarnMisbehavingListener(error);
        }

        private void OnSentEventCompleted(Mailing mailing, int listeners) {
            _log.LogDiagEventSent(mailing.Event, listeners);

            if (listeners != 0) {
                UpdateStatistics(stats => stats.Add(sentEvents: 1));
            }
        }

        /// <summary>
        /// Unlike ChannelPool.ChangeStatus, this raises the event on every call, even when change
        /// returns an equal value.
        /// </summary>
        private void UpdateStatistics(Func<EventStatistics, EventStatistics> change) {
            Volatile.Update(ref _stats, change);
            OnStatisticsChanged();
        }

        public void Dispose() {
            _dispatcher.Dispose();
            _log.Dispose();
            _filters.Dispose();
        }
    }
}
