/*
 * Queues outbound data, hands each message to a caller-supplied callback while a WCF channel is
 * open, and tracks each send by message id until Acknowledge completes it. At most _maxWindowSize
 * sends are in flight at once. A send that times out or throws is requeued ahead of normal
 * traffic, and enough consecutive failures abort the channel. Inbound messages go through a
 * separate queue that passes each message's content to every MessageReceived handler. Connect must
 * run before Add, because it creates both queues and binds the channel. The three-parameter
 * subclass adds an Options value that PrepareForReuse replaces.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Timing;
using MiroNor.Common.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

namespace MiroNor.Common.Net.WebSocket
{
    /// <summary>
    /// Adds an Options value to the base pipeline. The value is set at construction and can be
    /// swapped by PrepareForReuse.
    /// </summary>
    public abstract class Pipeline<TDataIn, TDataOut, TOptions> : Pipeline<TDataIn, TDataOut>
    {
        public TOptions Options { get; private set; }

        public Pipeline(TOptions options, Guid sessionId, IClock clock, TimeSpan ackTimeout, int maxWindowSize = 1, int maxDeliverFailures = 10)
            : base(sessionId, clock, ackTimeout, maxWindowSize, maxDeliverFailures)
        {
            Options = options;
        }

        public Pipeline(TOptions options, Guid sessionId, IClock clock, IWebSocketConfig config)
            : base(sessionId, clock, config)
        {
            Options = options;
        }

        protected internal virtual void PrepareForReuse(TOptions newOptions)
        {
            Options = newOptions;
        }
    }

    public class Pipeline<TDataIn, TDataOut> : IPipeline
    {
        /// <summary>
        /// Two queues behind one interface. Retries go to the priority queue and new data to the
        /// normal one, and adding to either raises OnAdded.
        /// </summary>
        private class PriorityPipeline<TPipeline>
        {
            private readonly Common.Pipeline<TPipeline> _priorityPipeline
                = new Common.Pipeline<TPipeline>();

            private readonly Common.Pipeline<TPipeline> _pipeline
                = new Common.Pipeline<TPipeline>();

            public PriorityPipeline()
            {
                _pipeline.OnAdded += Added;
                _priorityPipeline.OnAdded += Added;
            }

            public event Action OnAdded;

            public void Add(TPipeline item)
            {
                _pipeline.Add(item);
            }

            public void AddPriority(TPipeline item)
            {
                _priorityPipeline.Add(item);
            }

            public int Count
            {
                get
                {
                    return _pipeline.Count + _priorityPipeline.Count;
                }
            }

            public bool TryTake(out TPipeline item)
            {
                // Short-circuits, so the normal queue is only tried when the priority queue is
                // empty.
                return _priorityPipeline.TryTake(out item) || _pipeline.TryTake(out item);
            }

            /// <summary>
            /// Event handlers are detached before disposal so a disposed queue no longer triggers
            /// Added.
            /// </summary>
            public virtual void Dispose()
            {
                _pipeline.OnAdded -= Added;
                _priorityPipeline.OnAdded -= Added;

                _pipeline.Dispose();
                _priorityPipeline.Dispose();
            }

            private void Added()
            {
                OnAdded.Raise();
            }
        }

        private PriorityPipeline<IMessage<TDataOut>> _pipeline;
        private Common.Pipeline<IMessage<TDataIn>> _inboundPipeline;
        private readonly IClock _clock;
        private readonly TimeSpan _ackTimeout;
        private readonly int _maxWindowSize;
        private readonly int _maxDeliverFailures;

        /// <summary>
        /// Guards the connect-time swap of channel, callback and queues, and the check-then-take in
        /// Process.
        /// </summary>
        private readonly object _lockObject = new object();
        private readonly HashSet<Func<IPipeline, TDataIn, Task>> _messageReceivedHandlers
            = new HashSet<Func<IPipeline, TDataIn, Task>>();

        /// <summary>
        /// In-flight sends keyed by message id; its Count is what the window limit is compared
        /// against.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<bool>> _waiters
            = new ConcurrentDictionary<Guid, TaskCompletionSource<bool>>();

        private Func<IMessage, Task> _callback;
        private System.ServiceModel.Channels.IChannel _channel;

        /// <summary>
        /// Consecutive failed sends. It is reset by a successful send and by every connect.
        /// </summary>
        private int _occurredFails;

        public Pipeline(Guid sessionId, [NotNull] IClock clock, TimeSpan ackTimeout, int maxWindowSize = 1, int maxDeliverFailures = 10)
        {
            _maxWindowSize = maxWindowSize;
            _maxDeliverFailures = maxDeliverFailures;
            SessionId = sessionId;
            _clock = clock;
            _ackTimeout = ackTimeout;
        }


        public Pipeline(Guid sessionId, [NotNull] IClock clock, IWebSocketConfig config)
        {
            _maxWindowSize = config.MaxWindowSize;
            _maxDeliverFailures = config.MaxFailDelivers;
            SessionId = sessionId;
            _clock = clock;
            _ackTimeout = config.AckTimeout;
        }

        public Guid SessionId { get; }

        public event Action<IPipeline, Guid> ConnectionClosed;
        public event Action<IPipeline, Guid> ConnectionOpened;

        public event Func<IPipeline, TDataIn, Task> MessageReceived
        {
            // A HashSet backs the event, so adding the same delegate twice registers it only once.
            add { _messageReceivedHandlers.Add(value); }
            remove { _messageReceivedHandlers.Remove(value); }
        }

        public int Count
        {
            // Queued plus in-flight messages; after Dispose only the in-flight part remains.
            get { return (_pipeline?.Count ?? 0) + _waiters.Count; }
        }

        public virtual  void Dispose()
        {
            if (_channel != null)
            {
                _channel.Closed -= OnClosed;
                _channel.Opened -= OnOpened;
            }

            _channel = null;
            _callback = null;

            _pipeline?.Dispose();
            _pipeline = null;
        }

        public virtual Task Connect([NotNull] IChannel channel, [NotNull] Func<IMessage, Task> callback)
        {
            return InternalConnect(channel, callback);
        }

        protected internal async Task InternalConnect([NotNull] IChannel channel, [NotNull] Func<IMessage, Task> callback, bool reset = false)
        {
            // Decided before the queues change: New on first connect, ReConnected when queues
            // already exist, Reseted when reset is requested.
            var state = _pipeline == null ? SessionState.New : !reset ? SessionState.ReConnected : SessionState.Reseted;

            lock (_lockObject)
            {
                _occurredFails = 0;
                _callback = callback;

                SetChannel(channel);

                // A reset cancels every in-flight send and discards both queues with any pending
                // messages. Cancelled sends are not faulted, so they are not requeued.
                if (reset && _pipeline != null)
                {
                    _waiters.ForEach(x => x.Value.SetCanceled());
                    _pipeline.Dispose();
                    _pipeline = null;

                    _inboundPipeline.Dispose();
                    _inboundPipeline = null;
                }

                if (_pipeline == null)
                {
                    _pipeline = new PriorityPipeline<IMessage<TDataOut>>();
                    // Every Add raises OnAdded, which calls Process, so new data is sent without
                    // waiting for StartProcessing.
                    _pipeline.OnAdded += Process;

                    _inboundPipeline = new Common.Pipeline<IMessage<TDataIn>>();
                    _inboundPipeline.Consume(new QuotaTaskPool(1), RaiseOnMessageReceived);
                }
            }

            // The connection info goes through the callback only on an open channel, and it is
            // awaited before StartProcessing begins draining the queue.
            if (_channel.State == CommunicationState.Opened)
            {
                await _callback(new ConnectionInfo
                {
                    Timestamp = _clock.UtcNow,
                    SessionId = SessionId,
                    SessionState = state
                });
            }

            StartProcessing();
        }

        public virtual void Add(TDataOut message)
        {
            // Throws if Connect has not created the queue yet or Dispose has cleared it.
            _pipeline.Add(new Message<TDataOut>(_clock.UtcNow, message));
        }

        /// <summary>
        /// Lets subclasses supply the completion source that each send waits on.
        /// </summary>
        protected virtual TaskCompletionSource<bool> CreateSendTaskCompletionSource()
        {
            return new TaskCompletionSource<bool>();
        }

        /// <summary>
        /// Unknown ids, including sends that already timed out and were removed, are ignored.
        /// </summary>
        internal void Acknowledge(Guid messageId)
        {
            TaskCompletionSource<bool> waiter;

            if (_waiters.TryRemove(messageId, out waiter))
            {
                waiter.TrySetResult(true);
            }
        }

        internal void AddInboundMessage(IMessage<TDataIn> message)
        {
            var pipeline = _inboundPipeline;
            // Messages are dropped silently when no inbound queue exists or it no longer accepts
            // items.
            if (pipeline?.IsAddingCompleted == false)
            {
                pipeline.Add(message);
            }
        }

        private Task SendMessage(IMessage<TDataOut> item, CancellationToken cancellation)
        {
            var cs = CreateSendTaskCompletionSource();
            // The waiter is registered before the callback runs, so an acknowledgement that
            // arrives quickly still finds it.
            _waiters[item.Id] = cs;

            try
            {
                if (_channel.State == CommunicationState.Opened)
                {
                    // The callback's task is not awaited. The send completes only through
                    // Acknowledge, the timer, or a synchronous exception.
                    _callback(item);
                }
                else
                {
                    // A closed channel completes the send with false. That is not a fault, so the
                    // message is not requeued and the failure count resets.
                    cs.TrySetResult(false);
                }
            }
            catch (Exception ex)
            {
                cs.TrySetException(ex);
            }

            // After _ackTimeout the send faults with TimeoutException; if it already completed,
            // TrySetException does nothing.
            var timer = _clock.CreateTimer(() =>
            {
                cs.TrySetException(new TimeoutException());
            }, _ackTimeout);

            cs.Task.ContinueWith(tr =>
            {
                timer.Dispose();

                _waiters.TryRemove(item.Id, cs);

                if (tr.IsFaulted)
                {
                    // Example: with _maxDeliverFailures 10, the tenth consecutive fault aborts an
                    // open channel. The message is still requeued either way.
                    if (Interlocked.Increment(ref _occurredFails) >= _maxDeliverFailures &&
                        _channel.State == CommunicationState.Opened)
                    {
                        _channel.Abort();
                    }

                    // timeout occurred, need to resend
                    _pipeline.AddPriority(item);
                }
                else
                {
                    // Any non-faulted completion, including false or cancelled, clears the failure
                    // streak.
                    Interlocked.Exchange(ref _occurredFails, 0);
                }

            }, cancellation);

            return cs.Task;
        }

        private void SetChannel(System.ServiceModel.Channels.IChannel channel)
        {
            if (_channel != null)
            {
                _channel.Closed -= OnClosed;
                _channel.Opened -= OnOpened;
            }

            _channel = channel;
            _channel.Closed += OnClosed;
            _channel.Opened += OnOpened;

            if (_channel.State == CommunicationState.Opened)
            {
                OnOpened(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns early when the channel is closed, nothing is queued, or the window is full;
        /// otherwise it calls Process once per window slot. Example: window 3 with 5 queued sends 3
        /// now, and each completion pulls the next.
        /// </summary>
        private void StartProcessing()
        {
            if (_channel.State != CommunicationState.Opened ||
                _pipeline.Count == 0 ||
                _waiters.Count >= _maxWindowSize)
            {
                return;
            }

            for (var idx = 0; idx < _maxWindowSize; idx++)
            {
                Process();
            }
        }

        private void Process()
        {
            IMessage<TDataOut> item;

            // The channel, window and take checks happen under the lock, while the waiter is
            // registered afterwards in SendMessage.
            lock (_lockObject)
            {
                if (_channel.State != CommunicationState.Opened ||
                    _waiters.Count >= _maxWindowSize ||
                    !_pipeline.TryTake(out item))
                {
                    return;
                }
            }

            // Each completed send, whether acknowledged, timed out or cancelled, calls Process
            // again to refill its window slot.
            SendMessage(item, CancellationToken.None)
                .ContinueWith(tr => Process());
        }

        private void OnOpened(object sender, EventArgs e)
        {
            ConnectionOpened?.Invoke(this, SessionId);
        }

        private void OnClosed(object sender, EventArgs e)
        {
            ConnectionClosed?.Invoke(this, SessionId);
        }

        private Task RaiseOnMessageReceived(IMessage<TDataIn> inboundMessage)
        {
            // All handlers start together. The returned task finishes when every handler has
            // finished, and faults if any of them faults.
            return Task.WhenAll(_messageReceivedHandlers.Select(h => h(this, inboundMessage.Content)));
        }
    }
}
