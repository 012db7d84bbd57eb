/*
 * Connects to a remote event server over a request channel, sends local events to it in batches
 * and dispatches the events it returns to local listeners. The shared constructor wires the
 * channel callbacks, creates a private EventService with an EventSequencer in front of it, and
 * sends a "Null" message so the server will talk to this client. When a Welcome arrives, the
 * server's identity is stored, a fresh sequencer is installed, polling starts and the remote
 * filter is registered. OnEvent messages from that server feed the sequencer and trigger an
 * immediate poll. Every other message except Disconnect trims the outgoing queue up to the
 * server's reported sequence and sends the next batch. Register and Deregister only affect the
 * local service, and Dispose sends Disconnect before tearing down.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Net;
using Microsoft.Extensions.Primitives;

namespace MiroNor.Common.Event
{
    public sealed class WebEventClient : IEventService, IDisposable
    {
        // Use the same poll interval as the server.
        private static readonly TimeSpan PollInterval = Const.PollInterval;
        private static readonly EventFilter DefaultRemoteFilter = EventFilter.Everything;

        private readonly Guid _id = Guid.NewGuid();
        /// <summary>
        /// Origin of the most recent Welcome; OnEvent drops messages from any other origin. It is
        /// written together with _eventSequencer under _serviceLock.
        /// </summary>
        private volatile Wrapper<Guid> _serviceId;
        private readonly object _serviceLock = new object();

        private volatile EventSequencer _eventSequencer;
        /// <summary>
        /// Outgoing events: SendEvent appends to it, and in this class only ForwardUpto in
        /// OnMessage moves it forward.
        /// </summary>
        private readonly EventNodePointer _eventsToSend = new EventNodePointer();

        /// <summary>Raised when a message from the server
        /// (be it return message for a request, responses from async pollings, or
        /// error messages related the messages we sent) indicates something may not be
        /// fine, like a failure in receiving/processing some event on the server side.
        /// </summary>
        public event Action<Exception> OnFault;

        private void OnChannelFault(FaultException error)
        {
            _log.LogDiagChannelFault(error);
            // Copying the delegate to a local keeps a concurrent unsubscribe from changing what is
            // invoked after the null check.
            var handler = OnFault;
            if (handler != null)
            {
                Invoke(() => handler(error));
            }
        }

        public event Action OnStatisticsChanged;

        private void RaiseOnStatisticsChanged()
        {
            var handler = OnStatisticsChanged;
            if (handler != null)
            {
                Invoke(handler);
            }
        }

        /// <summary>
        /// Incremented only through Interlocked in NextCorrelation, so the first message carries
        /// correlation 1 and each later message a distinct value.
        /// </summary>
        private int _lastCorrelation;

        private readonly RequestChannelClient<IEventClient> _channel;
        private readonly IEventService _eventService;
        private readonly Timer _pollTimer;
        private readonly EventFilter _remoteFilter;
        private readonly ILogContext _log;
        private Action _onConnectionStatusChanged;


        private WebEventClient([NotNull] EventFilter remoteFilter, [NotNull] ILogContextFactory logFactory)
        {
            if (logFactory == null)
            {
                throw new ArgumentNullException(nameof(logFactory));
            }

            // The single-argument Timer constructor leaves the timer idle until OnWelcome gives it
            // a due time and period.
            _pollTimer = new Timer(OnPoll);

            _channel = new RequestChannelClient<IEventClient>(Const.ClientTimeout);
            _channel.OnConnectionStatusChanged += OnChannelConnectionStatusChanged;
            _channel.OnFault += OnChannelFault;
            _channel.OnMessage += OnMessage;

            // Incoming events reach local listeners through this private service via the
            // sequencer, and its statistics changes are re-raised as this client's
            // OnStatisticsChanged.
            _eventService = new EventService(logFactory);
            _eventService.OnStatisticsChanged += RaiseOnStatisticsChanged;
            _eventSequencer = new EventSequencer(_eventService);
            _remoteFilter = remoteFilter;

            _log = Logging.Create(logFactory, "web_event_client");

            ProvokeWelcome();
        }

        /// <summary>Reflect the status of the underlying connection to a remote party.
        /// Use this to decide whether publication of an event should be saved/queued locally.
        /// </summary>
        public event Action OnConnectionStatusChanged
        {
            add
            {
                if (value == null)
                {
                    // Not supported, caller has no intention of registering a callback.
                    return;
                }

                // Since we use a CoW pattern akin to an RCU lock.
                Volatile.Update(ref _onConnectionStatusChanged, del => del + value);
                // A new subscriber is called at once, so it learns the current status without
                // waiting for the next change.
                value();
            }
            remove => Volatile.Update(ref _onConnectionStatusChanged, del => del - value);
        }

        private void OnChannelConnectionStatusChanged()
        {
            _log.LogDiagChannelConnectionStatusChanged(_channel.ConnectionStatus);
            // Delegates are immutable and add and remove replace the field, so this one read gives
            // a stable snapshot to invoke.
            var tmp = Volatile.Read(ref _onConnectionStatusChanged);
            if (tmp != null)
            {
                Invoke(tmp);
            }
        }

        /// <summary>
        /// Sends a "Null" message with a fresh correlation and no payload, which prompts the server
        /// to answer with a Welcome.
        /// </summary>
        private void ProvokeWelcome()
        {
            // The server marks a physical channel as a "client" on itself. It needs to
            // be provoked by an outgoing message from us, for it either to receive or
            // send anything. The message has to be nullary ('Nullary' is a new word for
            // 'None'), so we use the custom one after 'Welcome'. (Because servers speak
            // first, and if not with 'Welcome' we are dead.)
            const string action = "Null";
            const int lastSequence = 0; // ignored when action is Null
            var header = new Header(action, _id, lastSequence, NextCorrelation());
            _log.LogDiagSendingMessage(header);
            _channel.Send(header);
        }

        public WebEventClient(string endpointConfigurationName, ILogContextFactory logFactory)
            : this(endpointConfigurationName, DefaultRemoteFilter, logFactory)
        {
        }

        public WebEventClient(
            [NotNull] string endpointConfigurationName,
            [NotNull] EventFilter remoteFilter,
            [NotNull] ILogContextFactory logFactory)
            : this(remoteFilter, logFactory)
        {
            if (endpointConfigurationName == null)
            {
                throw new ArgumentNullException(nameof(endpointConfigurationName));
            }

            _channel.Start(endpointConfigurationName);
        }

        public WebEventClient(
            [NotNull] string endpointConfigurationName,
            [NotNull] EndpointAddress remoteAddress,
            [NotNull] ILogContextFactory logFactory)
            : this(endpointConfigurationName, remoteAddress, DefaultRemoteFilter, logFactory)
        {
        }

        public WebEventClient(
            [NotNull] string endpointConfigurationName,
            [NotNull] EndpointAddress remoteAddress,
            [NotNull] EventFilter remoteFilter,
            [NotNull] ILogContextFactory logFactory)
            : this(remoteFilter, logFactory)
        {
            if (endpointConfigurationName == null)
            {
                throw new ArgumentNullException(nameof(endpointConfigurationName));
            }

            if (remoteAddress == null)
            {
                throw new ArgumentNullException(nameof(remoteAddress));
            }

            _channel.Start(endpointConfigurationName, remoteAddress);
        }

        public WebEventClient(
            [NotNull] Binding binding, 
            [NotNull] EndpointAddress remoteAddress,
            [NotNull] ILogContextFactory logFactory)
            : this(binding, remoteAddress, DefaultRemoteFilter, logFactory)
        {
        }

        public WebEventClient(
            [NotNull] Binding binding, 
            [NotNull] EndpointAddress remoteAddress,
            [NotNull] EventFilter remoteFilter,
            [NotNull] ILogContextFactory logFactory)
            : this(remoteFilter, logFactory)
        {
            if (binding == null)
            {
                throw new ArgumentNullException(nameof(binding));
            }

            if (remoteAddress == null)
            {
                throw new ArgumentNullException(nameof(remoteAddress));
            }

            _channel.Start(binding, remoteAddress);
        }

        public static WebEventClient FromConfig(
            [NotNull] WcfEndpointConfig wcfEndpointConfig,
            [NotNull] EventFilter remoteFilter,
            [NotNull] ILogContextFactory logFactory)
        {
            // Without an endpoint configuration name, the binding is built from Binding and
            // BindingName and Address is required. With a name, Address is optional and, when
            // present, is passed together with the name.
            if (!wcfEndpointConfig.EndpointConfigurationName.HasValue)
            {
                var binding = WcfBindingFactory.Create(
                    (string)wcfEndpointConfig.Binding,
                    wcfEndpointConfig.BindingName.GetValueOrDefault());
                return new WebEventClient(
                    binding, new EndpointAddress((string)wcfEndpointConfig.Address), remoteFilter, logFactory);
            }

            return wcfEndpointConfig.Address.HasValue
                ? new WebEventClient(
                    (string)wcfEndpointConfig.EndpointConfigurationName,
                    new EndpointAddress((string)wcfEndpointConfig.Address),
                    remoteFilter,
                    logFactory)
                : new WebEventClient(
                    (string)wcfEndpointConfig.EndpointConfigurationName,
                    remoteFilter,
                    logFactory);
        }

        /// <summary>
        /// Follows whichever sequencer OnWelcome last installed, so after a reconnect it reports
        /// the fresh sequencer's value.
        /// </summary>
        private int LastSequence => _eventSequencer.Last;

        public EventStatistics Statistics => _eventService.Statistics;
        
        public ConnectionStatus ConnectionStatus => _channel.ConnectionStatus;

        private int NextCorrelation() => Interlocked.Increment(ref _lastCorrelation);

        public void Register(EventFilter filter, Action<Event> onEvent)
            => _eventService.Register(filter, onEvent);

        public void Deregister(EventFilter filter, Action<Event> onEvent)
            => _eventService.Deregister(filter, onEvent);

        public void SendEvent(Event @event)
        {
            // The event is queued, and the batch below is taken from that queue. The event can
            // therefore go out in this call or in a batch sent after a later server message.
            _eventsToSend.Append(@event);
            ChannelSendEvents();
        }

        private void ChannelSendEvents()
        {
            // At most 20 queued events go into one message; an element with no children means
            // nothing is pending, and no message is sent.
            var events = SequencedEventCollection.ToXElement(_eventsToSend.Take(20), _log);
            if (!events.HasElements) { return; } // nothing to send
            var header = new Header("SendEvent", _id, LastSequence, NextCorrelation());
            _log.LogDiagSendingEventMessage(events, header.Correlation);
            _channel.Send(header, events);
        }

        private void OnMessage(Header header, XmlReader reader)
        {
            _log.LogDiagReceivedMessage(header.Action, header.Origin, header.Correlation);
            switch (header.Action)
            {
                // We always need to store the returned lastSequence first.
                case "OnEvent": OnEvent(header, reader); break;
                case "Welcome": OnWelcome(header); break;
                // Disconnect returns here and skips the queue trim and the send below.
                case "Disconnect": return;
            }

            // Messages not recognized are otherwise ignored.
            _eventsToSend.ForwardUpto(header.LastSequence);
            ChannelSendEvents();
        }

        private void OnWelcome(Header serviceHeader)
        {
            // The server has to provide a new identity on every connect.
            // Either on first time connect or on reconnect.
            lock (_serviceLock)
            {
                // The identity and the sequencer are swapped under the lock OnEvent uses to read
                // them. An incoming event is therefore never checked against one server and then
                // sequenced for another.
                _serviceId = (Wrapper<Guid>)serviceHeader.Origin;
                _eventSequencer = new EventSequencer(_eventService);
            }

            // Regular polling starts here; the first poll comes one interval after the Welcome.
            _pollTimer.Change(PollInterval, PollInterval);

            const string action = "Register";
            // Read after the new sequencer is installed, so the Register message reports the fresh
            // sequencer's value.
            var lastSequence = LastSequence;
            var header = new Header(action, _id, lastSequence, NextCorrelation());
            _log.LogDiagSendingMessage(header);
            _channel.Send(header, _remoteFilter);
        }

        private void OnEvent(Header serviceHeader, XmlReader reader)
        {
            EventSequencer eventSequencer;
            lock (_serviceLock)
            {
                // Events whose origin is not the server of the latest Welcome are dropped without
                // being sequenced.
                if ((Guid)_serviceId != serviceHeader.Origin)
                {
                    return;
                }

                eventSequencer = _eventSequencer;
            }

            var events = (XElement)XNode.ReadFrom(reader);
            // The sequencer captured under the lock is used outside it, so a Welcome arriving
            // meanwhile does not redirect this batch.
            eventSequencer.Send(SequencedEventCollection.GetSequencedEvents(events), _log);
            // After events arrive, a poll runs at once and the normal interval then resumes, so
            // further events are fetched without waiting a full period.
            _pollTimer.Change(TimeSpan.Zero, PollInterval);
        }

        private void OnPoll(object timerState)
        {
            // Timer callback, run on a thread-pool thread; the request carries the poll interval
            // as its payload.
            var header = new Header("Poll", _id, LastSequence, NextCorrelation());
            _log.LogDiagSendingMessage(header);
            _channel.Send(header, Const.PollInterval);
        }

        private static void Invoke(Action action) { action(); }

        public void Dispose()
        {
            // The timer is disposed first so no new poll is scheduled while the Disconnect message
            // and the teardown below run.
            _pollTimer.Dispose();

            const string action = "Disconnect";
            var lastSequence = LastSequence;
            var header = new Header(action, _id, lastSequence, NextCorrelation());
            _log.LogDiagSendingMessage(header);
            _channel.Send(header);
            _channel.Dispose();
            _eventService.Dispose();
            _log.Dispose();
        }
    }
}
