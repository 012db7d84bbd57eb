/*
 * Stands in for an event service in tests. It records every Register, Deregister and SendEvent
 * call in public lists and MethodCalled flags, and keeps a separate list of the registrations
 * still in effect. Each sent event is delivered synchronously, on the calling thread, to the
 * matching active listeners. Before delivery the event is serialized, deserialized and made
 * read-only, so handlers see what a transport would hand them. GetSentEvents lets a test query the
 * sent events by prototype type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Test;

namespace MiroNor.Common.Event.Test
{
    public sealed class TestEventService : IEventService
    {
        [NotNull] private EventStatistics _statistics = new EventStatistics();

        /// <summary>
        /// Registrations currently in effect: Register adds to it, Deregister removes from it, and
        /// GetListeners searches only this list.
        /// </summary>
        [NotNull]
        public readonly List<Tuple<EventFilter, Action<Event>>> ActiveRegistrations =
            new List<Tuple<EventFilter, Action<Event>>>();

        /// <summary>
        /// Every registration ever made, in call order, kept even after a matching Deregister.
        /// </summary>
        [NotNull]
        public readonly List<Tuple<EventFilter, Action<Event>>> RegisteredListeners =
            new List<Tuple<EventFilter, Action<Event>>>();

        [NotNull] public readonly MethodCalled RegisterCalled = new MethodCalled();

        [NotNull]
        public readonly List<Tuple<EventFilter, Action<Event>>> DeregisteredListeners =
            new List<Tuple<EventFilter, Action<Event>>>();

        [NotNull] public readonly MethodCalled DeregisterCalled = new MethodCalled();

        [NotNull] public readonly List<Event> SendEvents = new List<Event>();
        [NotNull] public readonly MethodCalled SendEventCalled = new MethodCalled();

        public event Action OnStatisticsChanged;

        [NotNull]
        public EventStatistics Statistics
        {
            get => _statistics;
            set
            {
                _statistics = value;
                // Every assignment raises OnStatisticsChanged, including the one at the end of
                // each SendEvent.
                OnStatisticsChanged.Raise();
            }
        }

        public void Register([NotNull] EventFilter filter, [NotNull] Action<Event> onEvent)
        {
            var listener = Tuple.Create(filter, onEvent);
            RegisteredListeners.Add(listener);
            RegisterCalled.Set();
            ActiveRegistrations.Add(listener);
        }

        public void Deregister([NotNull] EventFilter filter, [NotNull] Action<Event> onEvent)
        {
            var listener = Tuple.Create(filter, onEvent);
            DeregisteredListeners.Add(listener);
            DeregisterCalled.Set();
            // Tuples compare by their items and delegates by target and method, so this removes
            // the first equal pair added by Register; a pair never registered leaves the list
            // unchanged.
            ActiveRegistrations.Remove(listener);
        }

        public void SendEvent([NotNull] Event message)
        {
            SendEvents.Add(message);
            SendEventCalled.Set();

            // Listeners get the round-tripped copy, while SendEvents keeps the object as passed
            // in, which is what GetSentEvents later filters.
            message = SerializeAndDeserialize(message).AsReadOnly();

            var deliveredCount = 0;
            foreach (var listener in GetListeners(message))
            {
                listener(message);
                ++deliveredCount;
            }

            // Adds 1 and the number of listeners invoked, so an event with no matching listener
            // adds (1, 0).
            Statistics = Statistics.Add(1, deliveredCount);
        }

        /// <summary>
        /// Distinct drops equal delegates, so a handler registered under two filters that both
        /// match is invoked and counted once.
        /// </summary>
        [NotNull]
        public IEnumerable<Action<Event>> GetListeners([NotNull] Event message)
            => ActiveRegistrations
                .Where(reg => reg.Item1.Matches(message))
                .Select(reg => reg.Item2)
                .Distinct();

        [NotNull]
        public IEnumerable<TEvent> GetSentEvents<TEvent>([NotNull] Func<TEvent, bool> predicate = null)
            where TEvent : EventPrototype, new()
        {
            // Selects sent events with the prototype's metadata filter, parses each into TEvent,
            // then applies the predicate, which accepts everything when null; the query is lazy,
            // so enumerating it later also sees later sends.
            var filter = (EventFilter)EventMetaData<TEvent>.Filter;
            if (predicate == null)
            {
                predicate = _ => true;
            }

            return SendEvents
                .Where(filter.Matches)
                .Select(EventBuilder.Parse<TEvent>)
                .Where(predicate);
        }

        [NotNull]
        private static Event SerializeAndDeserialize([NotNull] Event message)
        {
            // Serializations should not matter in the test service as the delivery mechanism
            // is usually in-memory. However, some errors in event handling code may only be
            // revealed at runtime due to late-binding method retargetting dynamically imposed
            // by the serialization method. Errors like the wrong Xml element is being addressed
            // because some C# property naming convention has been broken.
            using (var stream = new MemoryStream())
            {
                Const.Serialize(message, stream);
                stream.Position = 0;
                return Const.Deserialize<Event>(stream);
            }
        }

        void IDisposable.Dispose() { }
    }
}
