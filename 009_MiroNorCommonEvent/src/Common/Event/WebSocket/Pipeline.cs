using System;
using System.Threading.Tasks;
using MiroNor.Common.Net.WebSocket;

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


        public IEventService EventService { get; }

        public EventStatistics Statistics => Volatile.Read(ref _stats);

        public EventStatistics DeliveryStatistics => Volatile.Read(ref _deliveryStats);

        public override void Add(Event message)
        {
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

        protected override TaskCompletionSource<bool> CreateSendTaskCompletionSource()
        {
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
