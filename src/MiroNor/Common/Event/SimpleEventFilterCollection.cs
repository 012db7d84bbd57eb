/*
 * Two thread-safe filter stores. The plain one holds a single immutable list, replaces it whole
 * through a read–build–swap loop, and answers whether any filter matches an event. The generic one
 * keeps an immutable filter list per listener in a ConcurrentDictionary and yields the listeners
 * with at least one matching filter. Both ignore EventFilter.Nothing on add and on remove.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Collections;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Event {
    public sealed class SimpleEventFilterCollection : IEventFilterCollection {
        /// <summary>
        /// Each change stores the new list returned by Add or Remove, so readers going through
        /// Filters see one whole list at a time.
        /// </summary>
        private IImmutableList<EventFilter> _filters = ImmutableList<EventFilter>.Empty;

        public bool IsEmpty { get { return Filters.Count == 0; } }

        private IImmutableList<EventFilter> Filters {
            get {
                return Volatile.Read(ref _filters);
            }
        }

        public void Add(EventFilter filter) {
            if (filter == null) {
                throw new ArgumentNullException(nameof(filter));
            }

            // Nothing is never stored, and Remove skips it the same way.
            if (filter.Equals(EventFilter.Nothing))
                return;

            IImmutableList<EventFilter> list;
            IImmutableList<EventFilter> targetList;
            // If another thread replaced the list between the read and CompareReplace, the loop
            // rebuilds from a fresh read, so concurrent changes are kept.
            do {
                list = Filters;
                targetList = list.Add(filter);
            } while (!Volatile.CompareReplace(ref _filters, targetList, list));
        }

        public void Remove(EventFilter filter) {
            if (filter == null) {
                throw new ArgumentNullException(nameof(filter));
            }

            if (filter.Equals(EventFilter.Nothing))
                return;

            IImmutableList<EventFilter> list;
            IImmutableList<EventFilter> targetList;
            do {
                list = Filters;
                targetList = list.Remove(filter);
            } while (!Volatile.CompareReplace(ref _filters, targetList, list));
        }

        /// <summary>
        /// Resets to an empty list, and the collection stays usable afterwards.
        /// </summary>
        public void Dispose() {
            Volatile.Write(ref _filters, (IImmutableList<EventFilter>)ImmutableList<EventFilter>.Empty);
        }

        public bool Matches(Event message) {
            if (message == null) {
                throw new ArgumentNullException(nameof(message));
            }

            // An empty collection matches no event.
            return Filters.Any(f => f.Matches(message));
        }
    }

    public sealed class SimpleEventFilterCollection<TListener> : IEventFilterCollection<TListener> {
        private readonly ConcurrentDictionary<TListener, IImmutableList<EventFilter>> _filters
            = new ConcurrentDictionary<TListener, IImmutableList<EventFilter>>();

        public bool IsEmpty { get { return _filters.Count == 0; } }

        public void Add(EventFilter filter, TListener listener) {
            if (filter == null) {
                throw new ArgumentNullException(nameof(filter));
            }

            if (listener == null) {
                throw new ArgumentNullException(nameof(listener));
            }

            if (filter.Equals(EventFilter.Nothing))
                return;

            // The first filter for a listener creates a one-element list. ConcurrentDictionary may
            // run the update delegate more than once under contention, which only builds another
            // list.
            _filters.AddOrUpdate(listener,
                                 _ => ImmutableList<EventFilter>.New(filter),
                                 (_, list) => list.Add(filter));
        }

        public void Remove(EventFilter filter, TListener listener) {
            if (filter == null) {
                throw new ArgumentNullException(nameof(filter));
            }

            if (listener == null) {
                throw new ArgumentNullException(nameof(listener));
            }

            if (filter.Equals(EventFilter.Nothing))
                return;

            // TryUpdate succeeds only while the entry still holds the list just read, and the loop
            // rereads whenever it or TryRemove fails. Removing the last filter drops the
            // listener's entry, so IsEmpty counts only listeners with filters. An unknown listener
            // ends the loop at once.
            while (true) {
                IImmutableList<EventFilter> list;
                if (_filters.TryGetValue(listener, out list)) {
                    var target = list.Remove(filter);

                    if (target.Count == 0) {
                        if (_filters.TryRemove(listener, list)) {
                            break;
                        }
                    } else if (_filters.TryUpdate(listener, target, list)) {
                        break;
                    }
                } else {
                    break;
                }
            }
        }

        /// <summary>
        /// Drops all filters of the listener at once; an unknown listener is ignored.
        /// </summary>
        public void Remove(TListener listener) {
            if (listener == null) {
                throw new ArgumentNullException(nameof(listener));
            }

            IImmutableList<EventFilter> _;
            _filters.TryRemove(listener, out _);
        }

        public void Dispose() {
            _filters.Clear();
        }

        public IEnumerable<TListener> Filter(Event message) {
            if (message == null) {
                throw new ArgumentNullException(nameof(message));
            }

            // The query is lazy and runs against the dictionary each time it is enumerated. A
            // listener is yielded once however many of its filters match.
            return _filters.Where(filter => filter.Value.Any(f => f.Matches(message)))
                           .Select(filter => filter.Key);
        }
    }
}
