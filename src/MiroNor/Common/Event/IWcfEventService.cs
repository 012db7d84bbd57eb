/*
 * Duplex WCF form of the event service in which every operation carries the caller's client id,
 * and events come back through the IEventListener callback contract instead of delegates; Ping
 * returns a bool for that client id.
 */
using System;
using System.ServiceModel;

namespace MiroNor.Common.Event
{
    [ServiceContract(CallbackContract = typeof(IEventListener))]
    public interface IWcfEventService : IDisposable
    {
        [OperationContract]
        void Register(Guid clientId, EventFilter filter);

        [OperationContract]
        void Deregister(Guid clientId, EventFilter filter);

        [OperationContract]
        void SendEvent(Guid clientId, Event message);

        [OperationContract]
        bool Ping(Guid clientId);
    }
}
