using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MiroNor.Common.Log;

namespace MiroNor.Common.Event
{
    /// <summary>
    /// This class is a mutable linked list node, so is not thread-safe for writing.
    /// It requires an external source of thread-safety by being accessed in a single thread.
    /// </summary>
    internal sealed class EventNode
    {
        public readonly SequencedEvent SequencedEvent;

        private EventNode _next;

        /// <summary>
        /// Sentinel head with sequence 0 and no event, so the first appended node gets sequence 1.
        /// </summary>
        public EventNode() : this(0, null)
        {
        }

        private EventNode(int sequence, Event message)
        {
            SequencedEvent = new SequencedEvent(sequence, message);
        }

        public int Sequence => SequencedEvent.Sequence;

        public EventNode Next => Volatile.Read(ref _next);

        public EventNode Append(Event @event)
        {
            // Here, we get a snapshot of the last node. If we're not the ones to barge in when replacing _next when
            // it's null, we'll need to start all over again. It'll be a cheap and low-contention process.

            EventNode node;

            EventNode last = this;
            do
            {
                // Re-walk from the last snapshot, since another thread may have appended after it.
                last = last.Last();
                // Sequence is always one more than the node it is linked after: 0, 1, 2, and so
                // on.
                node = new EventNode(last.Sequence + 1, @event);
            }
            while (!Volatile.CompareReplace(ref last._next, node, null));

            return node;
        }

        public EventNode Last()
        {
            EventNode node = this;
            while (node.Next != null)
            {
                node = node.Next;
            }
            return node;
        }

    }

    /// <summary>
    /// Holds the node before the first unread event, so Current is the next event still to be read.
    /// </summary>
    internal sealed class EventNodePointer : IEnumerable<SequencedEvent>
    {
        private readonly object _lock = new object();

        private EventNode _previous;

        public EventNodePointer(EventNode previous)
        {
            if (previous == null)
                throw new ArgumentNullException(nameof(previous));
            _previous = previous;
        }

        public EventNodePointer()
        {
            _previous = new EventNode();
        }

        public EventNode Current => Volatile.Read(ref _previous).Next;

        public void Append(Event @event) => _previous.Append(@event);

        /// <param name="sequence"> Passes through all nodes that are less than or equal to the sequence </param>
        public void ForwardUpto(int sequence)
        {
            // With nodes 1 to 5 and sequence 3, nodes 1, 2 and 3 are passed and Current becomes
            // node 4.
            ForwardUntil(node => sequence < node.Sequence);
        }

        /// <param name="predicate">Passes through nodes until the predicate matches a node</param>
        public void ForwardUntil(Func<SequencedEvent, bool> predicate)
        {
            lock (_lock)
            {
                // Stops at the first node the predicate accepts, or at the end of the list,
                // leaving _previous on the last node passed.
                while (Current != null && !predicate(Current.SequencedEvent))
                {
                    _previous = Current;
                }
            }
        }

        public void SkipAll()
        {
            lock (_lock)
            {
                // Moves to the tail, so Current becomes null until new events are appended.
                _previous = _previous.Last();
            }
        }

        public IEnumerator<SequencedEvent> GetEnumerator()
        {
            // Enumerates without taking the lock and sees nodes appended while iterating.
            EventNode node = Current;
            while (node != null)
            {
                yield return node.SequencedEvent;
                node = node.Next;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// This class provides a thread-safe implementation for sequencing events.
    /// </summary>
    internal sealed class EventSequencer
    {
        private readonly IEventService _eventService;
        private readonly object _synchronizer = new object();

        /// <summary>
        /// Highest sequence handled so far; only larger sequences are handled again.
        /// </summary>
        private volatile int _lastSequence;

        public EventSequencer(IEventService eventService)
        {
            _eventService = eventService;
        }

        public int Last => _lastSequence;

        /// <summary>
        ///     Sends all events with a sequence higher than the latest sequence sent.
        /// </summary>
        /// <param name="sequencedEvents"> The sequenced events </param>
        /// <param name="log"> The log context for failed events </param>
        public void Send(IEnumerable<SequencedEvent> sequencedEvents, ILogContext log)
        {
            Send(sequencedEvents, null, log);
        }

        /// <summary>
        ///     Sends all events with a sequence higher than the latest sequence sent.
        /// </summary>
        /// <param name="sequencedEvents"> The sequenced events </param>
        /// <param name="onSend"> Called for each event before it has been sent. To be called in same thread as Send(). </param>
        /// <param name="log"> The log context for failed events </param>
        public void Send(IEnumerable<SequencedEvent> sequencedEvents, Action<Event> onSend, ILogContext log)
        {
            lock (_synchronizer)
            {
                // Events at or below the last handled sequence are skipped, so replaying an
                // overlapping range sends nothing twice.
                foreach (SequencedEvent seqEv in sequencedEvents.Where(seqEv => _lastSequence < seqEv.Sequence))
                {
                    // Recorded before sending, so an event whose send throws is not resent by a
                    // later call.
                    _lastSequence = seqEv.Sequence;
                    if (seqEv.Event.IsSuccess)
                    {
                        onSend?.Invoke(seqEv.Event);
                        _eventService.SendEvent(seqEv.Event);
                    }
                    else
                    {
                        // Failed events still advance the sequence, so each is logged once and
                        // then skipped.
                        Logging.WarnSerializationException(log, seqEv.Event.Error);
                    }
                }
            }
        }
        
    }
}
