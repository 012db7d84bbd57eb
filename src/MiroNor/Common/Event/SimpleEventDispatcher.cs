/*
 * Delivers each mailing at once on the calling thread through SendGuarded, so one listener's
 * exception does not stop the others; there is no queue and nothing to release.
 */
namespace MiroNor.Common.Event
{
    public sealed class SimpleEventDispatcher : IEventDispatcher
    {

        public void Dispatch(Mailing mailing)
        {
            mailing.SendGuarded();
        }

        public void Dispose()
        {
        }
    }
}
