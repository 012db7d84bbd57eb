/*
 * Disposable collection that pairs event filters with listeners; Filter returns the sequence of
 * listeners it selects for a given event, and removal works either by filter and listener together
 * or by listener alone.
 */
using System;
using System.Collections.Generic;

namespace MiroNor.Common.Event
{
    public interface IEventFilterCollection<TListener> : IDisposable
    {
        bool IsEmpty { get; }

        void Add(EventFilter filter, TListener listener);

        void Remove(EventFilter filter, TListener listener);

        void Remove(TListener listener);

        IEnumerable<TListener> Filter(Event message);
    }
}
