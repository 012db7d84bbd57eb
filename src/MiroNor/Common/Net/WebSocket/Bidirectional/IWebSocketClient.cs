using System;
using System.Threading.Tasks;

namespace MiroNor.Common.Net.WebSocket.Bidirectional
{
    /// <summary>
    /// Obsolete as an error, so any use fails to compile. SendAsync is inherited.
    /// </summary>
    [Obsolete("Please use 'normal' pipeline which is bidirectional as well", true)]
    public interface IWebSocketClient<TDataIn, TDataOut> : MiroNor.Common.Net.WebSocket.IWebSocketClient<TDataIn, TDataOut>
    {
        /// <summary>
        /// Sends the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>Task.</returns>
        Task Send(TDataOut data);
    }
}
