/*
 * WCF callback contract whose single one-way operation accepts any action and sends no reply.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace MiroNor.Common.Net.WebSocket
{
    [ServiceContract]
    public interface IWebSocketCallBack
    {
        [OperationContract(IsOneWay = true, Action = "*")]
        Task SendMessage(Message message);
    }
}
