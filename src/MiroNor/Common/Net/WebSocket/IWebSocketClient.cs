/*
 * Declares a WebSocket client in two layers: a non-generic part for starting, connecting and
 * closing, and a generic part that adds typed sending and events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Net.WebSocket
{    
    public interface IWebSocketClient
    {
        bool IsOpen { get; }
        Task StartAsync(Uri uri, CancellationToken cancellation);
        Task<ConnectionInfo> ConnectAsync(Uri uri, CancellationToken cancellationToken);
        Task CloseAsync();
    }
    /// <summary>
    /// TDataIn only flows out through events and TDataOut only into SendAsync, which allows the
    /// variance.
    /// </summary>
    public interface IWebSocketClient<out TDataIn, in TDataOut> : IWebSocketClient
    {
        event Func<IWebSocketClient, TDataIn, Task> MessageReceived;
        event Action<IWebSocketClient, ExceptionInfo> ExceptionReceived;
        event Action<IWebSocketClient, byte[]> InvalidDataReceived;
        event Action<IWebSocketClient, ConnectionInfo> ConnectionUpdated;

        Task SendAsync(TDataOut data);
    }
}
