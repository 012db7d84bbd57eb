/*
 * Declares a handler that processes one received push payload asynchronously.
 */
using System.Threading.Tasks;
using MiroNor.Common.PushNotification;

namespace MiroNor.Common.Device
{
    public interface IPnsHandler
    {
        Task OnReceive(IPayload payload);
    }
}
