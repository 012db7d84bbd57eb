/*
 * Immutable pair of event counters. Add and Set return new instances, so a reader holding one
 * never sees it change.
 */
using System;

namespace MiroNor.Common.Event {
    public sealed class EventStatistics {
        private readonly int _receivedEvents;
        private readonly int _sentEvents;

        public EventStatistics() { }

        private EventStatistics(int receivedEvents, int sentEvents) {
            _receivedEvents = receivedEvents;
            _sentEvents = sentEvents;
        }

        public int ReceivedEvents {
            get { return _receivedEvents; }
        }

        public int SentEvents {
            get { return _sentEvents; }
        }

        /// <summary>
        /// Only increments are allowed, and a negative argument throws before anything is built.
        /// Example: counts (3, 1) with Add(receivedEvents: 1) give (4, 1).
        /// </summary>
        public EventStatistics Add(int receivedEvents = 0, int sentEvents = 0) {
            if (receivedEvents < 0) {
                throw new ArgumentOutOfRangeException("receivedEvents", "cannot decrement received events count");
            }
            if (sentEvents < 0) {
                throw new ArgumentOutOfRangeException("sentEvents", "cannot decrement sent events count");
            }

            receivedEvents += this._receivedEvents;
            sentEvents += this._sentEvents;

            return new EventStatistics(receivedEvents, sentEvents);
        }

        /// <summary>
        /// A negative argument, which is the default, keeps the current value, so Set(sentEvents:
        /// 0) resets only the sent count.
        /// </summary>
        public EventStatistics Set(int receivedEvents = -1, int sentEvents = -1) {
            return new EventStatistics(
                receivedEvents < 0 ? _receivedEvents : receivedEvents,
                sentEvents < 0 ? _sentEvents : sentEvents);
        }
    }
}
