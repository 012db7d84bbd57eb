/*
 * Declares registering and unregistering push payload handlers under a type string.
 */
namespace MiroNor.Common.Device
{
    public interface IPnsReceiver
    {
        void Register(string type, IPnsHandler handler);

        void Unregister(string type, IPnsHandler handler);
    }
}
