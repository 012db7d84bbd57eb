/*
 * Declares one asynchronous operation that delivers a text message.
 */
using System.Threading.Tasks;

namespace MiroNor.Common.Notifiers
{
    public interface INotifier
    {
        Task Notify(string message);
    }
}
