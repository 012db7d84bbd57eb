/*
 * Sends request messages over pooled WCF request channels and turns replies, faults and connection
 * changes into events. Each send wraps its header and body in a MessageFactory that can rebuild
 * the Message for retries. PrivateSend asks the channel pool for a channel and otherwise queues
 * the factory. Communication failures requeue the message and arm a one-shot retry timer, and
 * _hasRetryScheduled halts queue draining until the timer fires or a later call succeeds.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using MiroNor.Common.Collections;

namespace MiroNor.Common.Event
{
    /// <summary>
    ///     A wrapper around WCF channel usage, to allow for transformations into callbacks etc.
    /// </summary>
    internal sealed partial class RequestChannelClient<TChannel> : IDisposable where TChannel : IRequestChannel
    {
        /// <summary>
        /// Holds either a prebuilt XElement body or a writer callback, plus an absolute deadline.
        /// Create builds a fresh Message on each call, because a WCF Message can be read only once
        /// and a retried send needs a new one.
        /// </summary>
        private sealed class MessageFactory
        {
            public readonly DateTime TimeoutTime;
            private readonly Header _header;
            private readonly XElement _body;
            private readonly Action<XmlWriter> _bodyWriter;

            private MessageFactory(Header header, Action<XmlWriter> bodyWriter, DateTime timeoutTime)
            {
                if (header == null)
                    throw new ArgumentNullException(nameof(header));
                if (bodyWriter == null)
                    throw new ArgumentNullException(nameof(bodyWriter));
                TimeoutTime = timeoutTime;
                _header = header;
                _bodyWriter = bodyWriter;
            }

            public MessageFactory(Header header, XElement body, DateTime timeoutTime)
            {
                if (header == null)
                    throw new ArgumentNullException(nameof(header));
                TimeoutTime = timeoutTime;
                _header = header;
                _body = body;
            }

            public static MessageFactory New<T>(Header header, T body, DateTime timeoutTime)
            {
                // The captured body is serialized, with its data contract root element, every time
                // a Message is created.
                return new MessageFactory(header, writer => body.Serialize(writer), timeoutTime);
            }

            public Message Create(MessageVersion version)
            {
                if (_bodyWriter != null)
                    return _header.CreateMessage(version, _bodyWriter);
                return _header.CreateMessage(version, _body);
            }
        }

        private readonly TimeSpan _defaultMessageTimeout;
        private readonly Timer _retryTimer;
        private volatile bool _hasRetryScheduled;

        private readonly LockedQueue<MessageFactory> _messageQueue = new LockedQueue<MessageFactory>();
        private readonly Flag _isDisposing = new Flag();
        private ChannelPool<TChannel> _channelPool = new ChannelPool<TChannel>();
        private ConnectionStatus _connStat = new ConnectionStatus(CommunicationState.Created);

        public event Action<FaultException> OnFault = _ => {};
        public event Action OnConnectionStatusChanged = () => {};

        public event MessageHandler OnMessage = (_, __) => {};

        public RequestChannelClient(TimeSpan defaultMessageTimeout)
        {
            _defaultMessageTimeout = defaultMessageTimeout;
            // The timer is constructed without a due time, so it fires only after ScheduleRetry
            // arms it.
            _retryTimer = new Timer(OnRetry);
        }

        public ConnectionStatus ConnectionStatus => Volatile.Read(ref _connStat);

        private void ChangeStatus(Func<ConnectionStatus, ConnectionStatus> change)
        {
            // Listeners are notified only when the statuses before and after the update differ by
            // value, so repeated identical updates raise nothing.
            Tuple<ConnectionStatus, ConnectionStatus> states = Volatile.Update(ref _connStat, change);
            if (!Equals(states.Item1, states.Item2))
                OnConnectionStatusChanged();
        }

        private ChannelPool<TChannel> ChannelPool => Volatile.Read(ref _channelPool);

        public void Start(string endpointConfigurationName)
        {
            ReplaceChannelPool(CreateChannelFactory(endpointConfigurationName));
        }

        public void Start(string endpointConfigurationName, EndpointAddress remoteAddress)
        {
            ReplaceChannelPool(CreateChannelFactory(endpointConfigurationName, remoteAddress));
        }

        public void Start(Binding binding, EndpointAddress remoteAddress)
        {
            ReplaceChannelPool(new ChannelFactory<TChannel>(binding, remoteAddress));
        }

        private void ReplaceChannelPool(ChannelFactory<TChannel> channelFactory)
        {
            ChangeStatus(status => status.ChangeState(CommunicationState.Opening));
            var newChannelPool = new ChannelPool<TChannel>(channelFactory);
            // The new pool is subscribed before it replaces the old one, and the old pool is
            // disposed only after the swap. SendAllQueuedMessages is handed to OpenFactory so that
            // queued messages can be flushed through it.
            newChannelPool.OnConnectionStatusChanged += OnChannelPoolStatusChanged;
            Interlocked.Exchange(ref _channelPool, newChannelPool).Dispose();
            newChannelPool.OpenFactory(SendAllQueuedMessages);
        }

        private void OnChannelPoolStatusChanged()
        {
            ChangeStatus(_ => ChannelPool.ConnectionStatus);
        }

        /// <summary>
        /// Send one-way or duplex message, without body.
        /// </summary>
        public void Send(Header header, TimeSpan timeout = default(TimeSpan))
        {
            PrivateSend(new MessageFactory(header, (XElement) null, GetTimeoutTime(timeout)));
        }

        /// <summary>
        /// Send one-way or duplex message.
        /// </summary>
        public void Send<T>(Header header, T body, TimeSpan timeout = default(TimeSpan))
        {
            PrivateSend(MessageFactory.New(header, body, GetTimeoutTime(timeout)));
        }

        /// <summary>
        /// Write one-way body to a writer. Not for duplex messages.
        /// </summary>
        public void Send(Header header, XElement body, TimeSpan timeout = default(TimeSpan))
        {
            PrivateSend(new MessageFactory(header, body, GetTimeoutTime(timeout)));
        }

        private void PrivateSend(MessageFactory messageFactory)
        {
            // The first callback begins the request on a pooled channel. The second queues the
            // message instead.
            ChannelPool.Take(
                channel => BeginRequest(messageFactory, channel),
                () => Enqueue(messageFactory));
        }

        private void OnRequested(IAsyncResult result, Usage<TChannel> channel, MessageFactory messageFactory)
        {
            Message reply = null;
            InvokeOrElseRetrySend(() => reply = channel.Value.EndRequest(result), NoOp, messageFactory);
            // The channel is released whether EndRequest succeeded or threw, and the reply is
            // handled only after release.
            channel.Dispose();
            if (reply != null)
                HandleReply(reply);
        }

        private static void NoOp()
        {
        }

        private void InvokeOrElseRetrySend(Action action, Action onFault, MessageFactory messageFactory)
        {
            try
            {
                action();
            }
            catch (FaultException e)
            {
                // Got a reply but it was a fault
                onFault();
                // FaultException derives from CommunicationException, so it must be caught first.
                // A fault is a real reply, so it is not retried, and execution falls through to
                // stop the retry timer.
                OnFault(e);
            }
            catch (CommunicationException ex)
            {
                onFault();
                ChangeStatus(_ => ConnectionStatus.Faulted(ex));
                // Channel-level failures go back on the queue behind the retry timer unless their
                // deadline has passed, in which case the message is dropped.
                if (!HasTimedOut(messageFactory))
                    ScheduleRetry(messageFactory);
                return;
            }
            catch (TimeoutException ex)
            {
                onFault();
                ChangeStatus(_ => ConnectionStatus.Faulted(ex));
                // Unlike channel failures, a timeout bypasses the retry timer; a message whose
                // deadline has passed is dropped.
                if (!HasTimedOut(messageFactory))
                    PrivateSend(messageFactory); // We should try right away
                return;
            }
            catch (Exception ex)
            {
                onFault();
                ChangeStatus(_ => ConnectionStatus.Faulted(ex));
            }
            // Reached after a success, a fault reply or an unexpected error. If a retry was
            // pending, it runs now and drains the queue without waiting for the timer.
            StopRetryTimer();
        }

        private void Enqueue(MessageFactory messageFactory)
        {
            _messageQueue.Enqueue(messageFactory);
            // We need to check channel failure, to breakout in case there has been a failure
            if (ChannelPool.CanCreateChannel)
                SendAllQueuedMessages();
        }
        
        private void SendAllQueuedMessages()
        {
            // Draining stops as soon as a retry is scheduled, because the fallback passed to Take
            // calls ScheduleRetry, which sets the flag. Messages past their deadline are dequeued
            // and discarded silently.
            while (ChannelPool.CanCreateChannel && !_hasRetryScheduled)
            {
                MessageFactory messageFactory;
                if (!_messageQueue.TryDequeue(out messageFactory))
                    return; // nothing more to send

                if (!HasTimedOut(messageFactory))
                {
                    ChannelPool.Take(
                        channel => BeginRequest(messageFactory, channel),
                        () => ScheduleRetry(messageFactory));
                }
            }
        }

        private void HandleReply(Message message)
        {
            // Replies that arrive once Dispose has begun are ignored.
            if (_isDisposing) return;
            // Any reply proves the connection works, so the status moves to Opened even when the
            // body is a fault.
            ChangeStatus(status => status.ChangeState(CommunicationState.Opened));
            using (XmlDictionaryReader reader = message.GetReaderAtBodyContents())
            {
                if (Header.IsFault(reader))
                {
                    OnFault(new FaultException(new FaultReason(Header.ReadFault(reader)), new FaultCode("Sender"), "Unknown"));
                    return;
                }

                var header = Header.StartRead(reader);
                // The reader sits inside the header element and is disposed when OnMessage
                // returns, so handlers must read the body synchronously.
                OnMessage(header, reader);
            }
        }

        private DateTime GetTimeoutTime(TimeSpan timeout)
        {
            // A zero timeout means "use the default". With no timeout and a 30-second default, the
            // deadline is now plus 30 seconds. With both zero, it is DateTime.MaxValue, so the
            // message never expires.
            if (timeout != default(TimeSpan)) 
                return DateTime.UtcNow + timeout;
            if (_defaultMessageTimeout != default(TimeSpan))
                return DateTime.UtcNow + _defaultMessageTimeout;
            return DateTime.MaxValue;
        }

        private static bool HasTimedOut(MessageFactory messageFactory)
        {
            return messageFactory.TimeoutTime < DateTime.UtcNow;
        }

        private void OnRetry(object timerState)
        {
            // The flag is cleared before draining, otherwise SendAllQueuedMessages would exit at
            // once.
            _hasRetryScheduled = false;
            SendAllQueuedMessages();
        }

        private void ScheduleRetry(MessageFactory messageFactory)
        {
            // The message goes to the back of the queue, so a retried message can end up behind
            // later ones.
            _messageQueue.Enqueue(messageFactory);
            _retryTimer.Change(Const.ChannelFailureRetryTimeout, TimeSpanTimeout.Infinite);
            _hasRetryScheduled = true;
        }

        private void StopRetryTimer()
        {
            if (!_hasRetryScheduled)
                return;
            _retryTimer.Change(-1, -1);
            OnRetry(null);
        }

        public void Stop()
        {
            // A pending retry drains the queue once before the remaining messages are discarded
            // and the pool is disposed.
            StopRetryTimer();
            _messageQueue.Clear();
            ChannelPool.Dispose();
        }

        public void Dispose()
        {
            // Set first, so that replies completing during shutdown are ignored by HandleReply.
            _isDisposing.Set();
            Stop();
            _retryTimer.Dispose();
            
        }
    }
}
