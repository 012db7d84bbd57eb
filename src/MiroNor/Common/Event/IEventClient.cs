/*
 * Synchronous request-channel contract whose catch-all operation takes a message with any action
 * and returns the reply message directly.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MiroNor.Common.Event
{
    [ServiceContract]
    public interface IEventClient : IRequestChannel 
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message OnRequest(Message message);
    }
}
