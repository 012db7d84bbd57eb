/*
 * Hands out wrappers around one shared EventService. Under a lock on Instance, GetOrConstruct
 * reuses the stored service or builds one, then wraps it in a new CachedEventService for each
 * caller. Disposing a wrapper only detaches its statistics forwarding and leaves the shared
 * service running.
 */
using System;

using MiroNor.Common.Extensions;
using MiroNor.Common.Log;

namespace MiroNor.Common.Event {
    public static class EventServiceFactory {
        private static readonly WeakReference<IEventService> Instance = new WeakReference<IEventService>();

        public static IEventService Create() {
            return GetOrConstruct();
        }

        /// <summary>
        /// The logFactory is used only when no shared service is stored yet; later callers get the
        /// existing service whatever factory they pass.
        /// </summary>
        public static IEventService Create(ILogContextFactory logFactory) {
            return GetOrConstruct(logFactory);
        }

        private static IEventService GetOrConstruct(ILogContextFactory logFactory = null) {
            IEventService result;

            lock (Instance) {
                result = Instance.Target;

                if (result != null) {
                    return new CachedEventService(result);
                }

                result = Construct(logFactory);
                Instance.Target = result;
            }

            // Reached only on the call that built a new service, and run outside the lock.
            AuthenticationByEvent.Instance.Touch();

            return new CachedEventService(result);
        }

        private static IEventService Construct(ILogContextFactory logFactory = null) {
            // A null logFactory falls back to LogContextFactory.Null, because the EventService
            // constructor throws on null.
            return new EventService(logFactory ?? LogContextFactory.Null);
        }

        private sealed class CachedEventService : IEventService {
            private readonly IEventService _eventService;

            public CachedEventService(IEventService eventService) {
                if (eventService == null)
                    throw new ArgumentNullException("eventService");

                _eventService = eventService;
                _eventService.OnStatisticsChanged += InvokeOnStatisticsChanged;
            }

            private void InvokeOnStatisticsChanged() {
                // The null check is needed because this event starts with no handler, unlike the
                // one in EventService.
                var handler = this.OnStatisticsChanged;

                if (handler != null) {
                    handler();
                }
            }

            public event Action OnStatisticsChanged;

            public EventStatistics Statistics {
                get { return _eventService.Statistics; }
            }

            public void Register(EventFilter filter, Action<Event> onEvent) {
                _eventService.Register(filter, onEvent);
            }

            public void Deregister(EventFilter filter, Action<Event> onEvent) {
                _eventService.Deregister(filter, onEvent);
            }

            public void SendEvent(Event message) {
                _eventService.SendEvent(message);
            }

            public void Dispose() {
                _eventService.OnStatisticsChanged -= InvokeOnStatisticsChanged;
            }
        }
    }
}
