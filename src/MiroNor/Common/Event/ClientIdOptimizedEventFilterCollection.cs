/*
 * Indexes listeners whose filter is exactly "ClientId equals constant Guid" in a dictionary from
 * that Guid to a listener set. Every other filter goes to a SimpleEventFilterCollection that is
 * created only on first use. Filter combines a single dictionary lookup on the message's ClientId
 * with the general collection's matches, with duplicates removed. Methods check IsValueCreated
 * first, so a collection that only ever held client-id filters never builds the general one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using MiroNor.Common.Collections;

using static System.Linq.Expressions.ExpressionType;
using System.Linq.Expressions;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Event
{
    public sealed class ClientIdOptimizedEventFilterCollection<TListener> :
        IEventFilterCollection<TListener>
    {
        private readonly Lazy<SimpleEventFilterCollection<TListener>> _otherFilters =
            new Lazy<SimpleEventFilterCollection<TListener>>(() => new SimpleEventFilterCollection<TListener>());

        private readonly ConcurrentDictionary<Guid, ConcurrentHashSet<TListener>> _clientFilters =
            new ConcurrentDictionary<Guid, ConcurrentHashSet<TListener>>();

        public void Add(EventFilter filter, TListener listener)
        {
            var mcef = filter as MemberCompareEventFilter;
            // Only an equality test with ClientId on the left and a constant on the right is
            // indexed; a reversed, non-equal or computed comparison falls through to the general
            // collection.
            if (mcef != null && mcef.Left is ClientId && mcef.Compare == Compare.Equal)
            {
                var right = mcef.Right as Constant;
                if (right != null)
                {
                    // A constant that is not a Guid yields null here and is handled as a general
                    // filter.
                    var clientId = right.Value as Guid?;
                    if (clientId != null)
                    {
                        // Because listeners are kept in a set, adding the same listener twice for
                        // one id stores it once, and one Remove takes it out.
                        var set = _clientFilters.GetOrAdd(clientId.Value, _ => new ConcurrentHashSet<TListener>());
                        set.Add(listener);
                        return;
                    }
                }
            }

            _otherFilters.Value.Add(filter, listener);
        }

        public void Remove(EventFilter filter, TListener listener)
        {
            var mcef = filter as MemberCompareEventFilter;
            if (mcef != null && mcef.Left is ClientId && mcef.Compare == Compare.Equal)
            {
                var right = mcef.Right as Constant;
                if (right != null)
                {
                    var clientId = right.Value as Guid?;
                    if (clientId != null)
                    {
                        // Removal must take the same path as Add; a filter of the same shape is
                        // looked up in the dictionary, never in the general collection.
                        RemoveClientIdListener(clientId.Value, listener);
                        return;
                    }
                }
            }

            // Nothing can be registered in a general collection that was never created, so it is
            // not built just to remove from it.
            if (!_otherFilters.IsValueCreated)
                return;

            _otherFilters.Value.Remove(filter, listener);
        }

        public void Remove(TListener listener)
        {
            // Removes the listener from every client id whose set contains it.
            _clientFilters
                .Where(cf => cf.Value.Contains(listener))
                .ForEach(cf => RemoveClientIdListener(cf.Key, listener));

            if (!_otherFilters.IsValueCreated)
                return;

            _otherFilters.Value.Remove(listener);
        }

        public IEnumerable<TListener> Filter(Event message)
        {
            IEnumerable<TListener> filtered;

            ConcurrentHashSet<TListener> listeners;
            filtered = _clientFilters.TryGetValue(message.ClientId, out listeners)
                ? listeners
                : Enumerable.Empty<TListener>();

            if (_otherFilters.IsValueCreated)
                filtered = filtered.Concat(_otherFilters.Value.Filter(message));

            // Distinct ensures a listener registered both by client id and by another matching
            // filter is returned once for this message.
            return filtered.Distinct();
        }

        public bool IsEmpty
        {
            get
            {
                // The dictionary never keeps an empty set, because RemoveClientIdListener leaves
                // the id out when its last listener goes, so Count reflects live registrations.
                return _clientFilters.Count == 0
                    && (!_otherFilters.IsValueCreated || _otherFilters.Value.IsEmpty);
            }
        }

        public void Dispose()
        {
            // Clears each set before dropping the dictionary, so a caller still holding a returned
            // set sees it empty.
            _clientFilters.Select(cf => cf.Value)
                .ForEach(listeners => listeners.Clear());
            _clientFilters.Clear();

            if (_otherFilters.IsValueCreated)
                _otherFilters.Value.Dispose();
        }

        /// <summary>
        /// Takes the id's set out of the dictionary, removes the listener, and puts the set back
        /// only if listeners remain. If another thread added a new set for the id in between, the
        /// remaining listeners are merged into that set instead of replacing it.
        /// </summary>
        private void RemoveClientIdListener(Guid clientId, TListener listener)
        {
            ConcurrentHashSet<TListener> listeners;
            if (!_clientFilters.TryRemove(clientId, out listeners))
                return;

            listeners.Remove(listener);

            if (listeners.Count > 0)
            {
                _clientFilters.AddOrUpdate(clientId, listeners,
                    (id, existing) =>
                    {
                        listeners.ForEach(l => existing.Add(l));

                        return existing;
                    });
            }
        }
    }
}
