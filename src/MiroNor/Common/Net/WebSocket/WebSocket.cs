/*
 * Wraps a ClientWebSocket so that whole binary messages can be sent and received in the background
 * once a connection is made. After a successful connect, two async void loops start: one reads
 * frames until a message ends and raises MessageReceived, and the other takes queued SendOperation
 * items from a Pipeline and sends them one at a time. SendAsync only enqueues and waits for its
 * operation's task. CloseAsync cancels the shared token that the receive loop uses. When the
 * receive loop stops, it marks the pipeline complete and sends whatever is still queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Extensions;
using MiroNor.Common.Threading;

namespace MiroNor.Common.Net.WebSocket
{
    public class WebSocket : IWebSocket
    {
        public event Action<byte[]> MessageReceived;
        public event Action<Exception> Disconnected;

        private const int DefaultResponseBufferSize = 1024;
        private readonly ClientWebSocket _client;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly int _responseBufferSize;

        private readonly Pipeline<SendOperation> _sendOperations = new Pipeline<SendOperation>();

        public WebSocket()
            : this(DefaultResponseBufferSize)
        {
        }

        public WebSocket(int responseBufferSize)
        {
            // Sizes of zero or below fall back to the default, so 0 or -5 both become 1024.
            _responseBufferSize = (responseBufferSize > 0) ? responseBufferSize : DefaultResponseBufferSize;
            _client = new ClientWebSocket();
        }

        public bool IsOpen
        {
            get { return _client.State == WebSocketState.Open; }
        }

        public async Task ConnectAsync(Uri connectionUri, WebSocketClientOptions options, CancellationToken cancellationToken)
        {

            try
            {
                // Headers are set before ConnectAsync because request options only take effect on
                // the handshake; any failure in either step is wrapped in a WebSocketException.
                await options.SetHttpHeaders((key, value) => _client.Options.SetRequestHeader(key, value));
                await _client.ConnectAsync(connectionUri, cancellationToken);
            }
            catch (Exception ex)
            {
                throw new WebSocketException("Could not connect to given Uri", ex);
            }

            // Both loops are async void and are not awaited, so their errors reach callers only
            // through Disconnected.
            StartListening();
            StartSending();
        }

        public async Task CloseAsync(CancellationToken cancellationToken)
        {
            if (!_cancellation.IsCancellationRequested)
            {
                // Cancelling stops a pending ReceiveAsync in the receive loop, which that loop
                // treats as a quiet exit.
                _cancellation.Cancel();
            }

            if (!IsOpen)
            {
                return;
            }

            await _client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, cancellationToken);
        }

        public async Task SendAsync(byte[] buffer, CancellationToken cancellationToken)
        {
            // The caller's token is tied to the operation, so cancelling it ends SendTask as
            // canceled even while the operation is still queued.
            var operation = new SendOperation(new ArraySegment<byte>(buffer), cancellationToken);
            _sendOperations.Add(operation);

            // Completes only after the send loop has tried the operation, or once the token
            // cancels it.
            await operation.SendTask;
        }

        private async void StartListening()
        {
            try
            {
                while (IsOpen)
                {
                    // Frames are collected until EndOfMessage; with a 1024-byte buffer, a
                    // 2500-byte message arrives as reads of 1024, 1024 and 452 bytes.
                    var receivedData = new List<byte>();
                    WebSocketReceiveResult result;
                    do
                    {
                        var responseBuffer = new byte[_responseBufferSize];
                        result = await _client.ReceiveAsync(new ArraySegment<byte>(responseBuffer), _cancellation.Token);
                        receivedData.AddRange(responseBuffer.Take(result.Count));
                    } while (!result.EndOfMessage);

                    // A Close frame raises Disconnected and ends the loop rather than being passed
                    // on as a message.
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        Disconnected?.Invoke(new WebSocketException("Connection closed by server"));
                        break;
                    }

                    MessageReceived?.Invoke(receivedData.ToArray());
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Other failures are reported, then a ProtocolError close is tried; any error from
                // that close is ignored.
                Disconnected?.Invoke(ex);
                try
                {
                    await _client.CloseOutputAsync(WebSocketCloseStatus.ProtocolError, ex.Message, CancellationToken.None);
                }
                catch
                {
                }
            }
            // Once receiving ends, no more operations are accepted, and those still queued are
            // sent here in turn.
            _sendOperations.CompleteAdding();
            while (_sendOperations.TryTake(out var operation))
                await operation.Send(_client);
        }

        private async void StartSending()
        {
            try
            {
                while (IsOpen)
                {
                    // Waits until an operation is queued; the loop checks IsOpen again only after
                    // each send.
                    var operation = await _sendOperations.TakeAsync();
                    await operation.Send(_client);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                Disconnected?.Invoke(ex);
            }
        }

        public void Dispose()
        {
            _cancellation.Dispose();
            _client.Dispose();
            _sendOperations.Dispose();
        }

        /// <summary>
        /// Pairs the payload with the caller's token and a completion source, so the awaiting
        /// caller learns whether the send succeeded, failed or was canceled.
        /// </summary>
        private class SendOperation
        {
            private ArraySegment<byte> _data;
            private readonly CancellationToken _cancellation;
            private CancellationTokenRegistration _cancellationRegistration;
            private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

            public SendOperation(ArraySegment<byte> data, CancellationToken cancellation)
            {
                _data = data;
                _cancellation = cancellation;
                _cancellationRegistration = cancellation.Register(() => _tcs.TrySetCanceled());
            }

            public Task SendTask
            {
                get { return _tcs.Task; }
            }

            public async Task Send(System.Net.WebSockets.WebSocket client)
            {
                try
                {
                    // An operation canceled while it waited in the queue is skipped without
                    // sending.
                    if (_tcs.Task.IsCanceled)
                    {
                        return;
                    }

                    // The data is sent as a single binary message, with the end-of-message flag
                    // set.
                    await client.SendAsync(_data, WebSocketMessageType.Binary, true, _cancellation);
                    _tcs.TrySetResult(true);
                }
                catch (TaskCanceledException)
                {
                    _tcs.TrySetCanceled();
                }
                catch (Exception ex)
                {
                    _tcs.TrySetException(ex);
                }
                finally
                {
                    // The registration is released after every attempt, so cancelling the token
                    // later no longer touches the completed task.
                    _cancellationRegistration.Dispose();
                }
            }
        }
    }
}
