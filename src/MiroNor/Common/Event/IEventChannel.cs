/*
 * WCF contract whose single operation accepts a message with any action and asynchronously returns
 * a raw reply message.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace MiroNor.Common.Event
{
    [ServiceContract]
    public interface IEventChannel
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Task<Message> OnRequest(Message message);
    }
}
