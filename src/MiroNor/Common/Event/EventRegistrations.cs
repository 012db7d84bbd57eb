/*
 * Records every filter and handler it registers with an IEventService so that RemoveAll or Dispose
 * can deregister them together. The typed overloads register a delegate that first parses the
 * incoming Event into the prototype type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MiroNor.Common.Event {
    public sealed class EventRegistrations : IEnumerable, IDisposable {
        private readonly IEventService _eventService;
        private readonly List<Tuple<EventFilter, Action<Event>>> _registrations = new List<Tuple<EventFilter, Action<Event>>>();

        public EventRegistrations(IEventService eventService) {
            if (eventService == null) {
                throw new ArgumentNullException(nameof(eventService));
            }

            _eventService = eventService;
        }

        public IEventService EventService { get { return _eventService; } }

        /// <summary>
        /// Registration happens before recording, so if Register throws, nothing is kept for later
        /// removal.
        /// </summary>
        public void Add(EventFilter filter, Action<Event> onEvent) {
            _eventService.Register(filter, onEvent);
            _registrations.Add(Tuple.Create(filter, onEvent));
        }

        public void Add<TEvent>(EventFilter<TEvent> filter, Action<TEvent> onEvent) where TEvent : EventPrototype, new() {
            // The wrapping delegate, not onEvent, is what gets registered and stored. Events that
            // fail to parse as TEvent are dropped silently.
            Add(filter.Filter, (Event @event) => {
                var parsed = EventBuilder.TryParse<TEvent>(@event);

                if (parsed.IsSuccess) {
                    onEvent((TEvent)parsed);
                }
            });

        }

        public void Add<TEvent>(Action<TEvent> onEvent) where TEvent : EventPrototype, new() {
            Add(EventMetaData<TEvent>.Filter, onEvent);
        }

        /// <summary>
        /// Each pair is deregistered with the same filter and delegate instances that were
        /// registered. The list is then cleared, so the object can be filled again.
        /// </summary>
        public void RemoveAll() {
            foreach (var registration in _registrations) {
                _eventService.Deregister(registration.Item1, registration.Item2);
            }

            _registrations.Clear();
        }

        public void Dispose() {
            RemoveAll();
        }

        /// <summary>
        /// IEnumerable plus a public Add lets C# collection-initializer syntax call Add for each
        /// entry.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() {
            throw new NotSupportedException("IEnumerable is only implemented to support collection initializer.");
        }
    }
}
