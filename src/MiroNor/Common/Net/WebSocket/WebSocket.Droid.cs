/*
 * Wraps a WebSocket4Net client behind IWebSocket. ConnectAsync opens the connection and waits on a
 * completion source settled by the Opened event, the Error event or the cancellation token. After
 * that, received data is forwarded through MessageReceived and later errors through Disconnected.
 * The current client lives in _client, which ConnectAsync sets, SendAsync requires, and CloseAsync
 * and Dispose clear. CloseAsync detaches the forwarding handlers before closing, so errors during
 * shutdown raise no Disconnected.
 */
using MiroNor.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WebSocket4Net;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;

namespace MiroNor.Common.Net.WebSocket
{
    public sealed class WebSocket : IWebSocket, IDisposable
    {
        #region Constants and Fields

        private readonly TimeSpan _dataProcessingTimeout = TimeSpan.FromSeconds(5);
        private WebSocket4Net.WebSocket _client;
        private TaskCompletionSource<bool> _connectionTask;

        #endregion

        #region IWebSocket Members

        public event Action<byte[]> MessageReceived;

        public event Action<Exception> Disconnected;

        /// <summary>
        /// False before ConnectAsync and after CloseAsync or Dispose, because _client is null then.
        /// </summary>
        public bool IsOpen => _client?.State == WebSocketState.Open;

        public async Task ConnectAsync(Uri connectionUri, WebSocketClientOptions options, CancellationToken cancellationToken)
        {
            var tcs = TcsEx<bool>.Asynchronous;

            // Cancellation fails the pending connect with a timeout-worded exception.
            // TrySetException makes it a no-op once the open has already succeeded or failed.
            cancellationToken.Register(() => tcs.TrySetException(new WebSocketException("Connection timeout. Could not connect to given Uri")));

            var headers = new List<KeyValuePair<string, string>>();

            // Headers are gathered first so they can be handed to the client constructor.
            await options.SetHttpHeaders((k, v) => headers.Add(new KeyValuePair<string, string>(k, v)));

            var client = new WebSocket4Net.WebSocket(connectionUri.AbsoluteUri, customHeaderItems: headers);

            // Attached before opening, so frames that arrive right after the handshake still reach
            // MessageReceived.
            client.DataReceived += OnDataReceived;

            EventHandler openHandler = (sender, e) => tcs.TrySetResult(true);

            EventHandler<ErrorEventArgs> errorHandler = (sender, e) => tcs.TrySetException(new WebSocketException(e.Exception.Message, e.Exception));

            client.Opened += openHandler;
            client.Error += errorHandler;

            // Stored before opening, so IsOpen and CloseAsync see the client while the connect is
            // pending, and also after it fails.
            _client = client;

            try
            {
                client.Open();

                // Awaiting rethrows the WebSocketException set by the error handler or the
                // cancellation callback.
                if (!await tcs.Task)
                {
                    throw new WebSocketException("Could not connect to given Uri");
                }

                // Only errors after a successful open are reported as Disconnected. Errors during
                // the connect surface as the exception from ConnectAsync instead.
                client.Error += CurrentOnErrorToRaiseDisconnect;
            }
            finally
            {
                // The one-shot connect handlers are removed on success and failure alike.
                client.Opened -= openHandler;
                client.Error -= errorHandler;
            }
        }

        #endregion

        #region IAsyncDisposable Members

        public async Task CloseAsync(CancellationToken cancellationToken)
        {
            await Task.Run(() =>
                           {
                               // Takes and clears the client atomically, so repeated or concurrent
                               // CloseAsync calls close it at most once.
                               var client = Interlocked.Exchange(ref _client, null);

                               if (client == null)
                               {
                                   return;
                               }

                               client.Error -= CurrentOnErrorToRaiseDisconnect;

                               client.DataReceived -= OnDataReceived;

                               client.Close();
                           }, cancellationToken);
        }

        public void Dispose()
        {
            _client?.Dispose();
            _client = null;
        }

        #endregion

        #region Methods

        public async Task SendAsync(byte[] buffer, CancellationToken cancellationToken)
        {
            if (_client == null)
            {
                throw new WebSocketException("First need to call ConnectAsync method.");
            }

            // The send runs on the thread pool. The token only prevents it from starting and does
            // not interrupt a send in progress.
            await Task.Run(() => _client.Send(buffer, 0, buffer.Length), cancellationToken);
        }

        private void OnDataReceived(object sender, DataReceivedEventArgs e)
        {
            MessageReceived?.Invoke(e.Data);
        }

        /// <summary>
        /// Wraps the transport error so subscribers always receive a WebSocketException, with the
        /// original as inner exception.
        /// </summary>
        private void CurrentOnErrorToRaiseDisconnect(object sender, ErrorEventArgs e)
        {
            Disconnected?.Invoke(new WebSocketException(e.Exception.Message, e.Exception));
        }

        #endregion
    }
}
