/*
 * Serves one event WebSocket session on the server side. Events from the event service that pass
 * the name filter, and then the promiscuous/local check in Add, are queued for the client. Events
 * the client sends are published back to the service only when the options are bidirectional.
 * Three sets of counters are kept: events queued, events published from the client, and send
 * attempts versus successful sends. Dispose undoes the registration and the subscription made in
 * the constructor.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.WebSocket;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Event.WebSocket
{
    public class Pipeline :
        Pipeline<Event, Event, IEventWebSocketOptions>,
        IEventServerClient
    {
        private EventStatistics _stats;
        private EventStatistics _deliveryStats;
        private string _eventFilter;

        public Guid Id => SessionId;

        public Guid ServerId => SessionId;

        private EventFilter EventFilter { get; set; }

        /// <summary>
        /// Creates the server side of an event WebSocket session: events of <paramref name="eventService"/> matching
        /// the options' name filter are queued for the client; events the client sends are published when the options
        /// are bidirectional.
        /// </summary>
        public Pipeline(
            [NotNull] IEventService eventService,
            [NotNull] IEventWebSocketOptions options,
            Guid sessionId,
            [NotNull] IClock clock,
            [NotNull] IWebSocketConfig config)
            : base(options, sessionId, clock, config)
        {
            EventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _stats = new EventStatistics();
            _deliveryStats = new EventStatistics();

            _eventFilter = options.NameFilter;
            EventFilter = EventFilter.ForName(_eventFilter);
            // Dispose deregisters the same filter instance and a delegate for the same method and
            // target, which compares equal, so the registration is found and removed.
            EventService.Register(EventFilter, Add);
            MessageReceived += OnMessageReceived;
        }

        public IEventService EventService { get; }

        public EventStatistics Statistics => Volatile.Read(ref _stats);

        public EventStatistics DeliveryStatistics => Volatile.Read(ref _deliveryStats);

        public override void Add(Event message)
        {
            // Promiscuous sessions forward every matching event except ones this pipeline
            // published itself; otherwise only events for which IsLocal holds are forwarded.
            if (Options.Promiscuous)
            {
                if (message.IsFromSource(this))
                {
                    return;
                }
            }
            else if (!message.IsLocal())
            {
                return;
            }

            // The 'add' is to avoid a race condition below.
            Volatile.Update(ref _stats, stats => stats.Add(1, 0));
            base.Add(message);
        }

        public override void Dispose()
        {
            MessageReceived -= OnMessageReceived;
            EventService.Deregister(EventFilter, Add);
            base.Dispose();
        }

        private Task OnMessageReceived(IPipeline pipeline, Event message)
        {
            if (Options.Bidirectional)
            {
                Volatile.Update(ref _stats, stats => stats.Add(0, 1));
                // Tagging the source lets a promiscuous Add on this same pipeline skip the echo of
                // the client's own event.
                message.SetSource(this);
                EventService.SendEvent(message);
            }

            return Task.CompletedTask;
        }

        protected override TaskCompletionSource<bool> CreateSendTaskCompletionSource()
        {
            // Each send attempt is counted in the second figure when created. The first figure
            // grows only when the send task completes with true, so faulted, cancelled or false
            // results leave it unchanged.
            Volatile.Update(ref _deliveryStats, stats => stats.Add(0, 1));
            var tcs = base.CreateSendTaskCompletionSource();

            tcs.Task.ContinueWith(tr =>
                {
                    if (!tr.IsFaulted && !tr.IsCanceled && tr.Result)
                    {
                        // The 'add' is to avoid a race condition below.
                        Volatile.Update(ref _deliveryStats, stats => stats.Add(1, 0));
                    }
                });

            return tcs;
        }
    }
}
