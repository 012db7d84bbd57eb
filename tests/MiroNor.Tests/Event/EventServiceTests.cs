/*
 * Tests the in-process event service end to end with a small typed event, ReadingEvent, carrying a
 * count, a text and a level. One test registers listeners under filters combined with &, |, ^ and
 * !. It sends a fixed set of events under both filter collections and compares each listener's
 * list. Others cover lambda-parsed typed filters, every dispatcher with its threading and
 * statistics, the round trip of typed properties through the Data dictionary, the factory, and
 * Usage finalization.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MiroNor.Tests.Event
{
    using MiroNor.Common.Event;
    using MiroNor.Common.Log;

    public enum Level { Low, High }

    /// <summary>
    /// The parameterless constructor satisfies the new() constraint of EventFilter&lt;TEvent&gt;.
    /// </summary>
    public sealed class ReadingEvent : EventPrototype
    {
        public const string Name = "test.reading";

        public ReadingEvent() : base(Name) { }

        /// <summary>
        /// Name and client id go to the base; the three properties end up in Data, as the
        /// round-trip test checks.
        /// </summary>
        public ReadingEvent(Guid clientId, int count, string text, Level level) : base(Name, clientId)
        {
            Count = count;
            Text = text;
            Level = level;
        }

        public int Count { get; set; }
        public string Text { get; set; }
        public Level Level { get; set; }
    }

    /// <summary>The in-process event service: filters, dispatchers, statistics, typed events.</summary>
    public class EventServiceTests
    {
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FiltersBuiltFromOperatorsPickTheListeners(bool clientIdOptimized)
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            // Both collections must give the same deliveries for the same filters.
            var filters = clientIdOptimized
                ? new ClientIdOptimizedEventFilterCollection<Action<Event>>()
                : EventFilterCollection.Default();
            using var service = new EventService(filters, new SimpleEventDispatcher(), LogContextFactory.Null);
            var got = new Dictionary<string, List<string>>();
            var handlers = new Dictionary<string, Action<Event>>();
            void On(string key, EventFilter filter)
            {
                var list = got[key] = new List<string>();
                // Each entry is the event name plus 'a' or 'b' for its client; the handler is kept
                // so it can be deregistered.
                service.Register(filter, handlers[key] = e => list.Add(e.Name + "/" + (e.ClientId == a ? "a" : "b")));
            }

            On("everything", EventFilter.Everything);
            On("nothing", EventFilter.Nothing);
            On("door and not a", EventFilter.ForName("door.*") & !EventFilter.ForClientId(a));
            On("door.open or a", EventFilter.ForName("door.open") | EventFilter.ForClientId(a));
            On("door xor a", EventFilter.ForName("door.*") ^ EventFilter.ForClientId(a));
            On("not (window or b)", !(EventFilter.ForName("window") | EventFilter.ForClientId(b)));
            On("not door", !EventFilter.ForName("door.*"));
            // The Guid converts on its own to a filter for that client.
            On("b", b);
            On("not a", !EventFilter.ForClientId(a)); // the client-id collection took it for "a"
            foreach (var (name, client) in new[] { ("door.open", a), ("door.close", b), ("window", a), ("window", b) })
                service.SendEvent(new Event(name, client));
            service.Deregister(EventFilter.Everything, handlers["everything"]);
            // A newly built filter equal to the registered one is enough to deregister it, since
            // not a misses the last event.
            service.Deregister(!EventFilter.ForClientId(a), handlers["not a"]);
            service.SendEvent(new Event("door.close", b));

            // Everything was deregistered before the fifth event, so it holds four.
            Assert.Equal(new[] { "door.open/a", "door.close/b", "window/a", "window/b" }, got["everything"]);
            Assert.Empty(got["nothing"]);
            Assert.Equal(new[] { "door.close/b", "door.close/b" }, got["door and not a"]);
            Assert.Equal(new[] { "door.open/a", "window/a" }, got["door.open or a"]);
            // door xor a skips door.open/a, where both sides hold, and window/b, where neither
            // does.
            Assert.Equal(new[] { "door.close/b", "window/a", "door.close/b" }, got["door xor a"]);
            Assert.Equal(new[] { "door.open/a" }, got["not (window or b)"]);
            Assert.Equal(new[] { "window/a", "window/b" }, got["not door"]);
            Assert.Equal(new[] { "door.close/b", "window/b", "door.close/b" }, got["b"]);
            Assert.Equal(new[] { "door.close/b", "window/b" }, got["not a"]);
        }

        [Fact]
        public void FilterParsedFromALambdaMatchesTypedEvents()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            using var service = new EventService(new SimpleEventDispatcher(), LogContextFactory.Null);
            var received = new List<ReadingEvent>();
            using var registrations = new EventRegistrations(service);
            // The lambda's conditions are parsed into a filter; every send below except the first
            // misses exactly one of them.
            registrations.Add(
                EventFilter<ReadingEvent>.New(e => e.Count > 2 && e.Text.StartsWith("he") && e.Level == Level.High && !(e.ClientId == a)),
                received.Add);

            service.SendEvent(new ReadingEvent(b, 3, "hello", Level.High));
            service.SendEvent(new ReadingEvent(b, 2, "hello", Level.High));
            // StartsWith is case-sensitive, so 'Hello' fails.
            service.SendEvent(new ReadingEvent(b, 3, "Hello", Level.High));
            service.SendEvent(new ReadingEvent(b, 3, "hello", Level.Low));
            service.SendEvent(new ReadingEvent(a, 3, "hello", Level.High));
            // The same data under another name still misses, so the typed filter also checks the
            // event name.
            service.SendEvent(new Event("test.other", b, new ReadingEvent(b, 3, "hello", Level.High).ToEvent().Data));

            var only = Assert.Single(received);
            Assert.Equal((b, 3, "hello", Level.High), (only.ClientId, only.Count, only.Text, only.Level));

            // No predicate leaves the inner filter null, which matches every event.
            var everything = new EventFilter<ReadingEvent>();
            Assert.True(everything.Matches(only));
            Assert.False((!everything).Matches(only)); // the negation of everything matches nothing
        }

        [Theory]
        [InlineData("Simple")]
        [InlineData("BackgroundThread")]
        [InlineData("Test")]
        [InlineData("Default")]
        public void SendEventGoesThroughEachDispatcherAndIsCounted(string kind)
        {
            IEventDispatcher dispatcher = kind switch
            {
                "Simple" => new SimpleEventDispatcher(),
                "BackgroundThread" => new BackgroundThreadEventDispatcher(),
                "Test" => new TestEventDispatcher(),
                _ => EventDispatcher.Default,
            };
            using var service = new EventService(dispatcher, LogContextFactory.Null);
            var received = new BlockingCollection<(Event, int)>();
            var changes = 0;
            service.OnStatisticsChanged += () => Interlocked.Increment(ref changes);
            if (kind != "Test") // the test dispatcher lets a listener's exception out of ProcessAll; the others guard
                service.Register(EventFilter.ForName("ping"), e => throw new InvalidOperationException("misbehaving listener"));
            service.Register(EventFilter.ForName("ping"), e => received.Add((e, Environment.CurrentManagedThreadId)));

            service.SendEvent(new Event("ping", Guid.Empty));
            service.SendEvent(new Event("nobody.listens", Guid.Empty));
            // The test dispatcher holds deliveries until ProcessAll, which reports one here.
            if (dispatcher is TestEventDispatcher test)
            {
                Assert.Empty(received);
                Assert.Equal(1, test.ProcessAll());
            }

            Assert.True(received.TryTake(out var delivery, Bound));
            Assert.Equal("ping", delivery.Item1.Name);
            // Only the background-thread and default dispatchers deliver on another thread.
            Assert.Equal(kind is "BackgroundThread" or "Default", delivery.Item2 != Environment.CurrentManagedThreadId);
            // Statistics may update after delivery, so they are awaited; of the two sends only the
            // ping, which had listeners, counts as sent, while both count as received.
            Assert.True(SpinWait.SpinUntil(() => service.Statistics.SentEvents == 1 && Volatile.Read(ref changes) == 3, Bound));
            Assert.Equal(2, service.Statistics.ReceivedEvents);
        }

        [Fact]
        public void TypedEventRoundTripsThroughTheDataDictionary()
        {
            var client = Guid.NewGuid();
            // The extra entry is added to the typed event's Data before it converts to Event, and
            // it survives the conversion.
            Event ev = new ReadingEvent(client, 3, "hello", Level.High) { Data = { ["extra"] = 1.5 } };

            Assert.Equal((ReadingEvent.Name, client), (ev.Name, ev.ClientId));
            // Keys match case-insensitively and the enum is stored by name, 'High'.
            Assert.Equal(new object[] { 3, "hello", "High", 1.5 }, new[] { ev.Data["count"], ev.Data["TEXT"], ev.Data["level"], ev.Data["extra"] });
            Assert.False(ev.Data.ContainsKey("EventName") || ev.Data.ContainsKey("ClientId"));

            var parsed = EventBuilder.Parse<ReadingEvent>(ev);
            Assert.Equal((client, 3, "hello", Level.High, 1.5), (parsed.ClientId, parsed.Count, parsed.Text, parsed.Level, parsed.Data["extra"]));

            ev.Data["count"] = "not a number";
            // A value that cannot convert back to the property's type makes TryParse fail.
            Assert.False(EventBuilder.TryParse<ReadingEvent>(ev).IsSuccess);
        }

        /// <summary>Create() without a log factory passed null to EventService, which always threw.</summary>
        [Fact]
        public void FactoryWithoutALogFactoryGivesAWorkingService()
        {
            using var service = EventServiceFactory.Create();
            var got = new TaskCompletionSource<Event>();
            service.Register(EventFilter.ForName("factory.ping"), e => got.TrySetResult(e));

            service.SendEvent(new Event("factory.ping", Guid.Empty));

            // Dispatch may run on another thread, so the first delivery is awaited within the
            // bound.
            Assert.True(got.Task.Wait(Bound));
        }

        /// <summary>A cleanup that threw left the finalizer armed: it disposed again and threw on the finalizer thread.</summary>
        [Fact]
        public void AUsageWhoseCleanupThrowsIsNotFinalizedAgain()
        {
            var traced = new StringWriter();
            var listener = new TextWriterTraceListener(traced);
            Trace.Listeners.Add(listener);
            try
            {
                // Runs in its own non-inlined method so nothing on this frame still refers to the
                // Usage when the collector runs.
                DisposeThrowing();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                listener.Flush();
                // A finalizer that disposed again would report through Trace, so the captured text
                // shows whether it did.
                Assert.DoesNotContain("Usage<System.Version> was not disposed", traced.ToString());
            }
            finally
            {
                // Trace.Listeners is process-wide, so the listener is removed even when the assert
                // fails.
                Trace.Listeners.Remove(listener);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            static void DisposeThrowing()
            {
                var usage = new Usage<Version>(new Version(1, 0), _ => throw new InvalidOperationException("cleanup failed"));
                // Dispose passes the cleanup's exception through to the caller.
                Assert.Throws<InvalidOperationException>(() => usage.Dispose());
            }
        }
    }
}
