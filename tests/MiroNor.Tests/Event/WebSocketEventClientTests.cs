/*
 * Runs WebSocketEventClient against a Kestrel endpoint that copies the connection's query string,
 * sends a JSON ConnectionInfo and then two event envelopes, and afterwards sorts each incoming
 * message into acknowledgements or the client's own event until the socket closes. The client
 * connects with name-filter, promiscuous and bidirectional options, which must arrive as query
 * parameters. It registers a local filter that only the first envelope passes. The test checks
 * that the client acknowledges both envelopes in order, counts both as received, hands one to its
 * handler with its JSON data turned into plain values, and posts its own event as a MutableEvent
 * envelope.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MiroNor.Tests.Event
{
    using MiroNor.Common.Event;
    using MiroNor.Common.Event.WebSocket;
    using MiroNor.Common.Net.WebSocket;
    using MiroNor.Tests.Net;
    using SystemWebSocket = System.Net.WebSockets.WebSocket;

    /// <summary>WebSocketEventClient against a minimal endpoint that speaks the event server's side of the socket.</summary>
    public class WebSocketEventClientTests
    {
        /// <summary>
        /// Upper limit on every wait, so a stalled socket fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

        [Fact]
        public async Task ReceivesEventsAcknowledgesThemAndSendsEvents()
        {
            Guid sessionId = Guid.NewGuid(), clientId = Guid.NewGuid();
            var envelopes = new[] { Envelope(clientId, "alice"), Envelope(clientId, "bob") };
            // The server fills this from the upgrade request's query string, and the test reads it
            // once ConnectAsync has returned.
            var query = new Dictionary<string, string>();
            var acks = new ConcurrentQueue<Guid>();
            var sentByClient = new TaskCompletionSource<JObject>();

            await using var server = LocalKestrel.Start(app =>
            {
                app.UseWebSockets();
                app.Map("/events", async context =>
                {
                    // Each value is a StringValues that converts to a string here; the connection
                    // options below are expected to arrive under these keys.
                    foreach (var (key, value) in context.Request.Query)
                        query[key] = value;
                    using var socket = await context.WebSockets.AcceptWebSocketAsync();
                    // The ConnectionInfo goes out before any envelope; its session id is what
                    // ConnectAsync returns, as checked below.
                    await SendAsync(socket, new ConnectionInfo { SessionId = sessionId, SessionState = SessionState.New }.Serialize(WebMessageFormat.Json));
                    foreach (var envelope in envelopes)
                        await SendAsync(socket, Encoding.UTF8.GetBytes(envelope.ToString()));
                    // Loops until ReceiveAsync returns null on the close message; each message in
                    // between is either an acknowledgement or the client's event.
                    for (JObject message; (message = await ReceiveAsync(socket)) != null;)
                    {
                        if ((string)message["type"] == nameof(AcknowledgeMessage))
                            acks.Enqueue((Guid)message["id"]);
                        else
                            sentByClient.TrySetResult(message);
                    }
                });
            });

            using var client = new WebSocketEventClient(new WebSocketClientOptions { MessageFormat = WebMessageFormat.Json });
            var received = new BlockingCollection<Event>();
            // Both parts of the filter must pass: the first envelope's who.name equals the
            // compared value and the second's does not, so only one event reaches received.
            client.Register(EventFilter.ForName("door.*") & MemberCompareEventFilter.Simple("who.name", Compare.Equal, "alice"), received.Add);

            var info = await client.ConnectAsync(new Uri($"ws://{server.Address().Authority}/events"),
                new EventWebSocketOptions { NameFilter = "door.*", Promiscuous = true, Bidirectional = true }, CancellationToken.None).WaitAsync(Bound);
            client.SendEvent(new Event("door.close", clientId, new Dictionary<string, object> { ["by"] = "alice" }));

            Assert.Equal(sessionId, info.SessionId);
            // Options arrive under their property names, with booleans written in lowercase.
            Assert.Equal(("door.*", "true", "true"), (query["NameFilter"], query["Promiscuous"], query["Bidirectional"]));
            Assert.True(received.TryTake(out var ev, Bound));
            // The JSON integer 3 arrives as a long, hence 3L.
            Assert.Equal(((Guid)envelopes[0]["content"]["Id"], "door.open", clientId, 3L), (ev.Id, ev.Name, ev.ClientId, ev.Data["count"]));
            // nested values were left as JValue, so "who.name" never matched and lists held JSON tokens
            Assert.Equal(new object[] { 1L, 2L }, ((IDictionary<string, object>)ev.Data["who"])["keys"]);
            // Both envelopes are acknowledged, including the one the local filter rejected;
            // SpinUntil is used because acknowledging and sending complete on the client's own
            // schedule.
            Assert.True(SpinWait.SpinUntil(() => acks.Count == 2 && client.Statistics.SentEvents == 1, Bound));
            // Acknowledgements carry the envelope id, not the event's content Id, and arrive in
            // the order the envelopes were sent.
            Assert.Equal(envelopes.Select(e => (Guid)e["id"]), acks);
            // ReceivedEvents counts both envelopes, while received is empty after the single take.
            Assert.Equal((2, 0), (client.Statistics.ReceivedEvents, received.Count));
            var sent = await sentByClient.Task.WaitAsync(Bound);
            // The client wraps its event in the same envelope shape the server uses, with type
            // MutableEvent and the event under content.
            Assert.Equal(("MutableEvent", "door.close", clientId, "alice"),
                ((string)sent["type"], (string)sent["content"]["Name"], (Guid)sent["content"]["ClientId"], (string)sent["content"]["Data"]["by"]));

            // Closing ends the server's receive loop, and IsOpen is false once the close
            // completes.
            await client.CloseAsync().WaitAsync(Bound);
            Assert.False(client.IsOpen);
        }

        /// <summary>An event envelope as the event server sends it.</summary>
        private static JObject Envelope(Guid clientId, string who) => new JObject
        {
            ["id"] = Guid.NewGuid(), ["timestamp"] = DateTime.UtcNow, ["type"] = "MutableEvent",
            ["content"] = new JObject
            {
                ["Id"] = Guid.NewGuid(), ["Name"] = "door.open", ["ClientId"] = clientId, ["IssuedAt"] = DateTime.UtcNow,
                ["Data"] = new JObject { ["count"] = 3, ["who"] = new JObject { ["name"] = who, ["keys"] = new JArray(1, 2) } },
            },
        };

        /// <summary>
        /// Sends the whole payload as one text message, flagged as the end of the message.
        /// </summary>
        private static Task SendAsync(SystemWebSocket socket, byte[] data)
            => socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None);

        /// <summary>
        /// Collects frames into a MemoryStream until EndOfMessage, so messages larger than the 1 KB
        /// buffer still parse; a close frame returns null and ends the server loop.
        /// </summary>
        private static async Task<JObject> ReceiveAsync(SystemWebSocket socket)
        {
            var data = new MemoryStream();
            var buffer = new byte[1024];
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                    return null;
                data.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
            // JObject.Parse throws unless the message is a JSON object.
            return JObject.Parse(Encoding.UTF8.GetString(data.ToArray()));
        }
    }
}
