/*
 * Non-generic variant that holds only filters; Matches gives a yes-or-no answer for one event
 * instead of returning listeners.
 */
using System;

namespace MiroNor.Common.Event
{
    public interface IEventFilterCollection : IDisposable
    {
        bool IsEmpty { get; }

        void Add(EventFilter filter);

        void Remove(EventFilter filter);

        bool Matches(Event message);
    }
}
