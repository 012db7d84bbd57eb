/*
 * WCF duplex service contract that routes every incoming action to ReceiveMessage, with
 * IWebSocketCallBack as its callback contract.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace MiroNor.Common.Net.WebSocket
{
    [ServiceContract(CallbackContract = typeof(IWebSocketCallBack))]
    public interface IWebSocketService
    {
        [OperationContract(Action = "*")]
        Task ReceiveMessage(Message message);
    }
}
