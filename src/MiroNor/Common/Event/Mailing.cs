/*
 * Pairs one event with a fixed list of listeners and optional error and completion callbacks. Send
 * calls the listeners in order and lets the first exception propagate, which skips the later
 * listeners and the completion callback. SendGuarded catches each listener's exception, reports it
 * to the error callback and continues, then calls the completion callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MiroNor.Common.Event
{
    public sealed class Mailing
    {
        private readonly Event _event;
        private readonly IList<Action<Event>> _listeners;
        private readonly Action<Mailing, Exception> _onError;
        private readonly Action<Mailing, int> _onDone;

        public Mailing(Event @event, IList<Action<Event>> listeners,
            Action<Mailing, Exception> onError, Action<Mailing, int> onDone)
        {
            _event = @event;
            // The list is wrapped, not copied, so this class cannot change it, but changes the
            // caller makes later show through.
            _listeners = new ReadOnlyCollection<Action<Event>>(listeners);
            _onError = onError;
            _onDone = onDone;
        }

        public Event Event { get { return _event; } }
        public IList<Action<Event>> Listeners { get { return _listeners; } }

        public void Send()
        {
            foreach (var l in _listeners)
                l(_event);

            if (_onDone != null)
                _onDone(this, _listeners.Count);
        }

        public void SendGuarded()
        {
            foreach (var l in _listeners)
                SendGuardedTo(l);

            // The count is the number of listeners called, not the number that succeeded; e.g.
            // three listeners with one throwing still reports 3.
            if (_onDone != null)
                _onDone(this, _listeners.Count);
        }

        private void SendGuardedTo(Action<Event> listener)
        {
            try
            {
                listener(_event);
            }
            catch (Exception e)
            {
                // With no error callback, exceptions are swallowed silently.
                if (_onError != null)
                    _onError(this, e);
            }
        }
    }
}
