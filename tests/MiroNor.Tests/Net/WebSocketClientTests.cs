/*
 * Tests the WebSocket client stack against a small Kestrel server, started per test through
 * LocalKestrel and mapped at /events. The first test runs a full session in JSON and in XML. The
 * server records the upgrade headers, sends a ConnectionInfo and then one message, and reads
 * client frames until close, splitting acknowledgements from replies. The second test has the
 * server close at once and checks that sends queued from the Disconnected handler still finish.
 * The ReceiveAsync helper joins frames into whole messages, and every wait is capped by Bound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using MiroNor.Common.Net.WebSocket;
using MiroNor.Common.Timing;
using Xunit;
using SystemWebSocket = System.Net.WebSockets.WebSocket;
using WebSocketMessageType = System.Net.WebSockets.WebSocketMessageType;

namespace MiroNor.Tests.Net
{
    /// <summary>WebSocketClient over 011's WebSocket against a minimal server that speaks what the client expects.</summary>
    public class WebSocketClientTests
    {
        /// <summary>
        /// Upper limit for every wait in these tests, so a broken exchange fails with a timeout
        /// instead of hanging.
        /// </summary>
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

        [Theory]
        [InlineData(WebMessageFormat.Json)]
        [InlineData(WebMessageFormat.Xml)]
        public async Task ExchangesMessagesWithAcknowledgements(WebMessageFormat format)
        {
            var sessionId = Guid.NewGuid();
            var sent = new Message<string>(DateTime.UtcNow, "hello");
            var headers = new Dictionary<string, string>();
            // Completed from inside the server loop when the client acknowledges and when it
            // replies, so the test can await both from outside the handler.
            var acknowledged = new TaskCompletionSource<Guid>();
            var replied = new TaskCompletionSource<string>();

            await using var server = LocalKestrel.Start(app =>
            {
                app.UseWebSockets();
                app.Map("/events", async context =>
                {
                    // The headers are copied before the upgrade, because they exist only on the
                    // HTTP request.
                    foreach (var name in new[] { "Authorization", "X-MessageFormat", "X-SessionId" })
                        headers[name] = context.Request.Headers[name];
                    using var socket = await context.WebSockets.AcceptWebSocketAsync();
                    // ConnectionInfo goes first, reporting the session id the client asked for and
                    // state New. The client's ConnectAsync is asserted to return these values.
                    await SendAsync(socket, new ConnectionInfo { SessionId = sessionId, SessionState = SessionState.New }.Serialize(format));
                    await SendAsync(socket, sent.Serialize(format));
                    // The loop ends when ReceiveAsync returns null, which happens once the
                    // client's close frame arrives.
                    for (byte[] data; (data = await ReceiveAsync(socket)) != null;)
                    {
                        Assert.True(data.TryDeserializeMessageBase(format, out var message));
                        // An acknowledgement carries the Id of the message it confirms, which is
                        // compared with sent.Id below. Any other message is read as the client's
                        // string reply.
                        if (message.Type == nameof(AcknowledgeMessage))
                            acknowledged.TrySetResult(message.Id);
                        else
                            replied.TrySetResult(data.DeserializeMessageWithContent<string>(format).Content);
                    }
                });
            });

            var received = new TaskCompletionSource<string>();
            // The factory hands the client a SlowToConnect, so its connecting overlaps the
            // server's first push.
            var client = new WebSocketClient<string>(() => new SlowToConnect(received.Task), new SystemClock(), new WebSocketClientOptions
            {
                MessageFormat = format, SessionId = sessionId, GetAccessTokenAsync = () => Task.FromResult("token"),
            });
            client.MessageReceived += (_, content) => { received.TrySetResult(content); return Task.CompletedTask; };

            // Authority supplies the host and the port that Kestrel bound.
            var info = await client.ConnectAsync(new Uri($"ws://{server.Address().Authority}/events"), CancellationToken.None).WaitAsync(Bound);
            await client.SendAsync("reply").WaitAsync(Bound);

            Assert.Equal((sessionId, SessionState.New), (info.SessionId, info.SessionState));
            Assert.Equal("hello", await received.Task.WaitAsync(Bound));
            Assert.Equal(sent.Id, await acknowledged.Task.WaitAsync(Bound));
            Assert.Equal("reply", await replied.Task.WaitAsync(Bound));
            // The access token is expected with the Bearer scheme, and the format and session id
            // as their ToString text.
            Assert.Equal(("Bearer token", format.ToString(), sessionId.ToString()), (headers["Authorization"], headers["X-MessageFormat"], headers["X-SessionId"]));
            await client.CloseAsync().WaitAsync(Bound);
            Assert.False(client.IsOpen);
        }

        /// <summary>Sends still queued when the socket stopped being open were never completed: their callers waited for ever.</summary>
        [Fact]
        public async Task SendsQueuedWhenTheServerClosesAreCompleted()
        {
            await using var server = LocalKestrel.Start(app =>
            {
                app.UseWebSockets();
                app.Map("/events", async context =>
                {
                    using var socket = await context.WebSockets.AcceptWebSocketAsync();
                    // The server starts the closing handshake at once, so the client sees its
                    // socket stop being open right after connecting.
                    await socket.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
                    // The server keeps reading until the client's close frame. A
                    // WebSocketException, raised if the client drops the connection instead, is
                    // swallowed so the handler can end.
                    try { while (await ReceiveAsync(socket) != null) { } } catch (System.Net.WebSockets.WebSocketException) { }
                });
            });
            using var socket = new WebSocket();
            var sends = new List<Task>();
            // The handler queues two sends at the moment the socket is no longer open, which is
            // the case under test.
            socket.Disconnected += _ =>
            {
                sends.Add(socket.SendAsync(new byte[] { 1 }, CancellationToken.None));
                sends.Add(socket.SendAsync(new byte[] { 2 }, CancellationToken.None));
            };

            await socket.ConnectAsync(new Uri($"ws://{server.Address().Authority}/events"), new WebSocketClientOptions(), CancellationToken.None);

            // Waits until the Disconnected handler has run and queued both sends. SpinUntil
            // returning false after Bound fails the test.
            Assert.True(SpinWait.SpinUntil(() => sends.Count == 2, Bound));
            var all = Task.WhenAll(sends);
            await Task.WhenAny(all, Task.Delay(Bound));
            // IsCompleted is also true for faulted or cancelled tasks, so a send may fail, but it
            // must not stay pending.
            Assert.True(all.IsCompleted);
        }

        /// <summary>011's WebSocket whose connecting ends only after the first message has been handled (a server that pushes at once).</summary>
        private sealed class SlowToConnect : IWebSocket
        {
            private readonly WebSocket _socket = new WebSocket();
            private readonly Task _firstMessageHandled;

            public SlowToConnect(Task firstMessageHandled) => _firstMessageHandled = firstMessageHandled;

            /// <summary>
            /// Events are forwarded to the wrapped socket, so handlers the client adds attach
            /// directly to it.
            /// </summary>
            public event Action<Exception> Disconnected { add => _socket.Disconnected += value; remove => _socket.Disconnected -= value; }
            public event Action<byte[]> MessageReceived { add => _socket.MessageReceived += value; remove => _socket.MessageReceived -= value; }
            public bool IsOpen => _socket.IsOpen;

            public async Task ConnectAsync(Uri connectionUri, WebSocketClientOptions options, CancellationToken cancellationToken)
            {
                await _socket.ConnectAsync(connectionUri, options, cancellationToken);
                // Bound caps this wait, so a first message that never arrives makes ConnectAsync
                // fail with a timeout.
                await _firstMessageHandled.WaitAsync(Bound);
                await Task.Delay(100); // time for its acknowledgement to go out
            }

            public Task CloseAsync(CancellationToken cancellationToken) => _socket.CloseAsync(cancellationToken);
            public Task SendAsync(byte[] buffer, CancellationToken cancellationToken) => _socket.SendAsync(buffer, cancellationToken);
            public void Dispose() => _socket.Dispose();
        }

        /// <summary>
        /// Each payload goes out as a single binary frame with endOfMessage set to true.
        /// </summary>
        private static Task SendAsync(SystemWebSocket socket, byte[] data)
            => socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, CancellationToken.None);

        /// <summary>
        /// Returns one whole message, or null when a Close frame arrives. A message larger than the
        /// 1024-byte buffer is read over several calls and joined in the stream; for example, 2500
        /// bytes might arrive as 1024, 1024 and 452.
        /// </summary>
        private static async Task<byte[]> ReceiveAsync(SystemWebSocket socket)
        {
            var data = new MemoryStream();
            var buffer = new byte[1024];
            System.Net.WebSockets.WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                    return null;
                data.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
            return data.ToArray();
        }
    }
}
