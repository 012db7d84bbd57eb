/*
 * Duplex callback for IWcfEventService; OnEvent is one-way, so the sender gets no reply.
 */
using System.ServiceModel;

namespace MiroNor.Common.Event
{
    public interface IEventListener
    {
        [OperationContract(IsOneWay = true)]
        void OnEvent(Event message);
    }
}
