using System;
using System.Linq.Expressions;
using System.Threading;

namespace MiroNor.Common.Event {
    /// <summary>
    /// Views the untyped service as a stream of TEvent. By default it filters with the type's
    /// metadata filter.
    /// </summary>
    public static class EventServiceExtensions {
        public static ObservableEventService<TEvent> Cast<TEvent>(this IEventService eventService) where TEvent : EventPrototype, new() {
            return new ObservableEventService<TEvent>(eventService);
        }
    }

    public sealed class ObservableEventService<TEvent> : IObservable<TEvent> where TEvent : EventPrototype, new() {
        private readonly IEventService _eventService;
        private readonly EventFilter<TEvent> _filter;

        public ObservableEventService(IEventService eventService) : this(eventService, EventMetaData<TEvent>.Filter) { }
        public ObservableEventService(IEventService eventService, EventFilter<TEvent> filter) {
            if (eventService == null)
                throw new ArgumentNullException("eventService");

            if (filter == null)
                throw new ArgumentNullException("filter");

            _eventService = eventService;
            _filter = filter;
        }

        public IEventService EventService {
            get { return _eventService; }
        }

        public EventFilter<TEvent> Filter {
            get { return _filter; }
        }

        /// <summary>
        /// Observers only ever receive OnNext. OnError and OnCompleted are never called.
        /// </summary>
        public IDisposable Subscribe(IObserver<TEvent> observer) {
            if (observer == null)
                throw new ArgumentNullException("observer");

            return Subscribe(observer.OnNext);
        }

        /// <summary>
        /// Events that do not parse as TEvent are dropped silently by the subscription.
        /// </summary>
        public IDisposable Subscribe(Action<TEvent> listener) {
            if (listener == null)
                throw new ArgumentNullException("listener");

            return new SubscribeHelper(_eventService, Filter.Filter, listener);
        }

        /// <summary>
        /// Returns a new observable with the narrowed filter. This instance and its existing
        /// subscriptions are unchanged.
        /// </summary>
        public ObservableEventService<TEvent> Where(Expression<Func<TEvent, bool>> predicate) {
            return new ObservableEventService<TEvent>(this.EventService, Filter.Where(predicate));
        }

        private sealed class SubscribeHelper : IDisposable {
            private IEventService _eventService;
            private readonly Action<TEvent> _listener;
            private readonly EventFilter _filter;
            private readonly GcHelper _gcHelper;

            public SubscribeHelper(IEventService eventService, EventFilter filter, Action<TEvent> listener) {
                _eventService = eventService;
                _listener = listener;
                _filter = filter;

                _gcHelper = new GcHelper(this);
                // The service holds only the GcHelper delegate, not this helper.
                _eventService.Register(filter, _gcHelper.Invoke);
            }

            public void OnEvent(Event @event) {
                MethodResult<TEvent> result = EventBuilder.TryParse<TEvent>(@event);

                if (result.IsSuccess) {
                    _listener(result.Value);
                }
            }

            public void Dispose() {
                // The exchange makes deregistration happen once, even when Dispose and the
                // finalizer race or Dispose is called twice.
                IEventService eventService = Interlocked.Exchange(ref _eventService, null);

                if (eventService != null) {
                    // A fresh delegate over the same target and method compares equal, so it
                    // matches the one registered.
                    eventService.Deregister(_filter, _gcHelper.Invoke);
                }

                GC.SuppressFinalize(this);
            }

            // If the user discards the disposable, the weak reference in _gcHelper can be destroyed. Otherwise our listener doesn't get called.
            // Fortunately, a finalizer is called at some point or the dispose method is called where we discard the listener from the _gcHelper.

            ~SubscribeHelper() {
                Dispose();
            }
        }

        // The GcHelper is required to circumvent that the _eventService keeps a reference to the Callback, which prevents the garbage
        // collector from destroying the whole SubscribeHelper, which in turn prevents the disposable handle from being garbage collected.

        private sealed class GcHelper {
            private readonly WeakReference _subscribeHelper;

            public GcHelper(SubscribeHelper subscribeHelper) {
                _subscribeHelper = new WeakReference(subscribeHelper);
            }

            /// <summary>
            /// Once the subscription handle has been collected, events are ignored until the
            /// finalizer deregisters.
            /// </summary>
            public void Invoke(Event @event) {
                SubscribeHelper target = (SubscribeHelper) _subscribeHelper.Target;

                if (target != null) {
                    target.OnEvent(@event);
                }
            }
        }
    }
}
