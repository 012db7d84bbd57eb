/*
 * Runs WebEventClient against a Kestrel endpoint that reads each SOAP request by hand and answers
 * according to the body element's local name, with scripted replies for registration, polling and
 * sending. On the first poll the server sends sequence 2 a second time, so the test checks that
 * the client counts three received events and passes only the door.open events to its local
 * handler. Every reply carries the server id and the last sequence the client sent, which the
 * SendEvent branch stores in shared state. The client's own event is read back with the same data
 * contract serializer and compared field by field.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace MiroNor.Tests.Event
{
    using MiroNor.Common.Event;
    using MiroNor.Common.Log;
    using MiroNor.Tests.Net;

    /// <summary>WebEventClient over a WCF request channel (BasicHttpBinding) to a local endpoint that speaks the SOAP event actions.</summary>
    public class WebEventClientTests
    {
        /// <summary>
        /// Upper limit on every wait, so a stalled exchange fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);
        /// <summary>
        /// One serializer for Event works in both directions: it writes the server's events into
        /// replies and reads the event the client sends.
        /// </summary>
        private static readonly DataContractSerializer EventSerializer = new DataContractSerializer(typeof(Event));

        [Fact]
        public async Task RegistersReceivesInSequenceAndSendsEvents()
        {
            Guid serverId = Guid.NewGuid(), clientId = Guid.NewGuid();
            var serverEvents = new[] { "door.open", "door.close", "door.open" }
                .Select(name => new Event(name, clientId, new Dictionary<string, object> { ["count"] = 3 })).ToArray();
            // These are completed from the server handler, which runs on request threads;
            // TrySetResult means a repeated request does not throw.
            var registered = new TaskCompletionSource<EventFilter>();
            var fromClient = new TaskCompletionSource<Event>();
            // polls counts Poll requests and clientLast holds the last sequence the client sent;
            // request threads touch both only through Interlocked and Volatile.
            int polls = 0, clientLast = 0;

            await using var server = LocalKestrel.Start(app => app.Map("/events", async context =>
            {
                // Loads the whole request body as XML; the reply reuses the envelope's own
                // namespace, so it matches whichever SOAP version the client wrote.
                var envelope = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, CancellationToken.None);
                XNamespace soap = envelope.Root.Name.Namespace;
                // Single() requires exactly one element in the Body, and that action element's
                // local name selects the branch below.
                var request = envelope.Root.Element(soap + "Body").Elements().Single();
                XElement reply;
                switch (request.Name.LocalName)
                {
                    case "Null":
                        reply = Header("Welcome");
                        break;
                    case "Register":
                        // The filter is the action element's only child; the server records the
                        // filter the client was constructed with and replies at once with
                        // sequences 1 and 2.
                        registered.TrySetResult((EventFilter)new DataContractSerializer(typeof(EventFilter)).ReadObject(request.Elements().Single().CreateReader()));
                        reply = Header("OnEvent", Events(1, 2));
                        break;
                    // The guard increments on every Poll, so only the first poll gets events;
                    // later polls fall through to the default Ok reply.
                    case "Poll" when Interlocked.Increment(ref polls) == 1:
                        reply = Header("OnEvent", Events(2, 3)); // 2 again: the client must drop it
                        break;
                    case "SendEvent":
                        // SendEvent wraps a single element, the event itself, whose sequence
                        // attribute is then sent back as "last".
                        var sent = request.Elements().Single().Elements().Single();
                        Volatile.Write(ref clientLast, (int)sent.Attribute("sequence"));
                        // verifyObjectName: false lets the event element's name differ from the
                        // contract's root name.
                        fromClient.TrySetResult((Event)EventSerializer.ReadObject(sent.CreateReader(), verifyObjectName: false));
                        reply = Header("Ok");
                        break;
                    default:
                        reply = Header("Ok");
                        break;
                }
                context.Response.ContentType = "text/xml; charset=utf-8";
                await context.Response.WriteAsync(new XElement(soap + "Envelope", new XElement(soap + "Body", reply)).ToString(SaveOptions.DisableFormatting));
            }));

            // Every reply element names its action and carries the server id as origin and the
            // client's last sent sequence, which is 0 until a SendEvent arrives.
            XElement Header(string action, object content = null)
                => new XElement(action, new XAttribute("origin", serverId), new XAttribute("last", Volatile.Read(ref clientLast)), content);

            // Builds an Events element of Event wrappers; sequences are 1-based, so sequence 2
            // carries serverEvents[1], the door.close event.
            XElement Events(params int[] sequences)
            {
                var events = new XElement("Events");
                foreach (var sequence in sequences)
                    using (var writer = events.CreateWriter())
                    {
                        // Each writer appends to events when disposed; WriteObjectContent writes
                        // only the members, so this code writes the wrapper and its sequence
                        // attribute itself.
                        writer.WriteStartElement("Event");
                        writer.WriteAttributeString("sequence", sequence.ToString());
                        EventSerializer.WriteObjectContent(writer, serverEvents[sequence - 1]);
                        writer.WriteEndElement();
                    }
                return events;
            }

            var received = new BlockingCollection<Event>();
            // The filter given here is the one sent in Register and checked below; the filter
            // given to Register only decides what reaches received.
            using var client = new WebEventClient(new BasicHttpBinding(), new EndpointAddress(new Uri(server.Address(), "/events")),
                EventFilter.ForName("door.*"), LogContextFactory.Null);
            client.Register(EventFilter.ForName("door.open"), received.Add);

            Assert.Equal(EventFilter.ForName("door.*"), await registered.Task.WaitAsync(Bound));
            // Of sequences 1 to 3, only 1 and 3 are door.open, so two takes empty the handler's
            // queue.
            Assert.True(received.TryTake(out var first, Bound));
            Assert.True(received.TryTake(out var third, Bound));
            Assert.Equal((serverEvents[0].Id, serverEvents[2].Id, 3), (first.Id, third.Id, first.Data["count"]));
            // SpinUntil is used because the counter may update after the handler has run; a value
            // of 3 means the resent sequence 2 was counted only once.
            Assert.True(SpinWait.SpinUntil(() => client.Statistics.ReceivedEvents == 3, Bound)); // sequence 2 once
            Assert.Equal(CommunicationState.Opened, client.ConnectionStatus.State);

            client.SendEvent(new Event("window.open", clientId, new Dictionary<string, object> { ["by"] = "alice" }));
            // Completes once the server handler has deserialized the posted event.
            var fromTheClient = await fromClient.Task.WaitAsync(Bound);
            Assert.Equal(("window.open", clientId, "alice"), (fromTheClient.Name, fromTheClient.ClientId, fromTheClient.Data["by"]));
            // No further event reached the handler, neither the door.close of sequence 2 nor its
            // second delivery.
            Assert.Empty(received);
        }
    }
}
