/*
 * Each read of Default creates a new BackgroundThreadEventDispatcher with its own queue.
 */
namespace MiroNor.Common.Event
{
    public static class EventDispatcher
    {
        public static IEventDispatcher Default
        {
            get { return new BackgroundThreadEventDispatcher(); }
        }
    }
}
