/*
 * No-op client behavior: it blocks nothing and leaves filters and events unchanged. Subclasses
 * override only the hooks they need; the ref parameters let an override replace an event, or set
 * it to null to drop it, as the derived behaviors do.
 */
namespace MiroNor.Common.Event
{
    public abstract class EventServerClientBehaviorBase : IEventServerClientBehavior
    {
        public virtual bool BlocksSendingEvents { get { return false; } }

        public virtual bool BlocksReceivingEvents { get { return false; } }

        public virtual void RegisterFilter(ref EventFilter filter)
        {
        }

        public virtual void DeregisterFilter(ref EventFilter filter)
        {
        }

        public virtual void SendingEvent(ref Event @event)
        {
        }

        public virtual void ReceivingEvent(ref Event @event)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
