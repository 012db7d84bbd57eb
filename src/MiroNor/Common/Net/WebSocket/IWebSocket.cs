/*
 * Declares a byte-level WebSocket: connect with options, send byte buffers and close, each
 * cancellable, while received messages and disconnections arrive through events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Net.WebSocket
{
    public interface IWebSocket : IDisposable
    {
        event Action<Exception> Disconnected;
        event Action<byte[]> MessageReceived;
        bool IsOpen { get; }

        Task ConnectAsync(Uri connectionUri, WebSocketClientOptions options, CancellationToken cancellationToken);
        Task CloseAsync(CancellationToken cancellationToken);
        Task SendAsync(byte[] buffer, CancellationToken cancellationToken);
    }
}
