/*
 * Bridges a remote event server over a WebSocket into the local IEventService shape. Outgoing
 * events are copied into MutableEvent and sent through the inner WebSocketClient. Incoming
 * MutableEvents are converted back to Event and rebroadcast to handlers registered on a private
 * EventService, then passed to subscribers of the explicit MessageReceived event. Exception,
 * invalid-data and connection events from the inner client are re-raised with this object as
 * sender. Register, Deregister and statistics act on the local EventService, so local handlers see
 * only events arriving from the socket, while server-side filtering comes from options encoded
 * into the connection URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Collections;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Net.WebSocket;
using MiroNor.Common.Text;
using MiroNor.Common.Timing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;

namespace MiroNor.Common.Event.WebSocket
{
    // ReSharper disable once UnusedMember.Global
    /// <summary>
    /// Provides access to a WebSocket connection to an event server. It provides similar functionality to the
    /// directly accessible event services - event registration and broadcasting - wrapping it up in a WebSocket
    /// connection to a remote server. Messages - that is events - are serialised - Microsoft uses "Actions" to
    /// refer to the locally broadcast messages - and sent via the WebSocket to the remote server for event
    /// registration and subsequent broadcasting there. As the WebSocket promises lost-free delivery you'll be able
    /// to more or less treat these two event services as the same.
    /// </summary>
    public sealed class WebSocketEventClient : IWebSocketClient<Event>, IEventService
    {
        /// <summary>
        /// Local fan-out for events received from the socket. Register, Deregister and Statistics
        /// act on this service, not on the remote server.
        /// </summary>
        private readonly EventService _eventService;
        /// <summary>
        /// Inner transport working in MutableEvent, the settable serialization form. Every
        /// conversion to and from Event happens in this class.
        /// </summary>
        private readonly WebSocketClient<MutableEvent> _client;

        /// <summary>
        /// Subscribers of the explicit MessageReceived event. Because this is a HashSet, adding the
        /// same delegate twice keeps one entry, so it runs once per message, and handler order is
        /// not defined.
        /// </summary>
        private readonly HashSet<Func<IWebSocketClient, Event, Task>> _messageReceivedHandlers =
            new HashSet<Func<IWebSocketClient, Event, Task>>();
        
        /// <summary>
        /// Create a websocket based event client.
        /// </summary>
        /// 
        /// <param name="options">The options to be used for the websocket, including timeouts and message buffer size.</param>
        /// <param name="clock">A clock for controlling time - defaults to the standard .NET clock.</param>
        /// <param name="log">The logfile factory to be used for application logs - defaults to one that simply discards everything.</param>
        public WebSocketEventClient(WebSocketClientOptions options, IClock clock = null, ILogContextFactory log = null)
        {
            // Without a log factory, LogContextFactory.Null is used.
            _eventService = new EventService(log ?? LogContextFactory.Null);
            
            // The socket is supplied as a factory rather than an instance. The clock falls back to
            // Clock.Default.
            _client = new WebSocketClient<MutableEvent>(() => new MiroNor.Common.Net.WebSocket.WebSocket(), 
                clock ?? Clock.Default, options);
            // Every inner event is routed through a handler that substitutes this object as the
            // sender.
            _client.MessageReceived += OnEventReceived;
            _client.ExceptionReceived += OnExceptionReceived;
            _client.InvalidDataReceived += OnInvalidDataReceived;
            _client.ConnectionUpdated += OnConnectionUpdated;
        }

        /// <inheritdoc/>
        public Task SendAsync(Event data) => _client.SendAsync(MutableEvent.FromEvent(data));

        /// <inheritdoc/>
        public bool IsOpen => _client.IsOpen;

        /// <inheritdoc/>
        public Task CloseAsync() => _client.CloseAsync();

        /// <summary>
        /// Backed by the handler set instead of a multicast delegate, so OnEventReceived can run
        /// every handler and await them together with Task.WhenAll.
        /// </summary>
        event Func<IWebSocketClient, Event, Task> IWebSocketClient<Event, Event>.MessageReceived
        {
            add => _messageReceivedHandlers.Add(value);
            remove => _messageReceivedHandlers.Remove(value);
        }

        /// <summary>
        /// Backing events for the explicit interface events. They are raised from the
        /// OnExceptionReceived, OnInvalidDataReceived and OnConnectionUpdated handlers.
        /// </summary>
        [UsedImplicitly] private event Action<IWebSocketClient, byte[]> InternalInvalidDataReceived;
        event Action<IWebSocketClient, byte[]> IWebSocketClient<Event, Event>.InvalidDataReceived
        {
            add => InternalInvalidDataReceived += value;
            remove => InternalInvalidDataReceived -= value;
        }

        [UsedImplicitly] private event Action<IWebSocketClient, ExceptionInfo> InternalExceptionReceived;
        event Action<IWebSocketClient, ExceptionInfo> IWebSocketClient<Event, Event>.ExceptionReceived
        {
            add => InternalExceptionReceived += value;
            remove => InternalExceptionReceived -= value;
        }

        [UsedImplicitly] private event Action<IWebSocketClient, ConnectionInfo> InternalConnectionUpdated;
        event Action<IWebSocketClient, ConnectionInfo> IWebSocketClient<Event, Event>.ConnectionUpdated
        {
            add => InternalConnectionUpdated += value;
            remove => InternalConnectionUpdated -= value;
        }

        /// <inheritdoc/>
        public async Task StartAsync(Uri uri, IEventWebSocketOptions options, CancellationToken cancellationToken)
        {
            // The options become query parameters first, and the interface overload then starts on
            // the rewritten URI.
            uri = GetParameterizedUri(uri, options);
            await ((IWebSocketClient)this).StartAsync(uri, cancellationToken);
        }

        /// <inheritdoc/>
        public async Task<ConnectionInfo> ConnectAsync(Uri uri, IEventWebSocketOptions options, CancellationToken cancellationToken)
        {
            // Same rewriting as StartAsync, but returns the connection info from the inner client.
            uri = GetParameterizedUri(uri, options);
            return await ((IWebSocketClient)this).ConnectAsync(uri, cancellationToken);
        }

        /// <summary>
        /// The plain-URI overloads go straight to the inner client, with no option parameters
        /// added.
        /// </summary>
        Task<ConnectionInfo> IWebSocketClient.ConnectAsync(Uri uri, CancellationToken cancellationToken) => 
            _client.ConnectAsync(uri, cancellationToken);

        Task IWebSocketClient.StartAsync(Uri uri, CancellationToken cancellationToken) => 
            _client.StartAsync(uri, cancellationToken);

        /// <summary>
        /// Merges the options into the URI's existing query, keeping unrelated parameters.
        /// Parameter order in the result follows dictionary enumeration. Example: a query
        /// NameFilter=a, with options.NameFilter "b", Promiscuous set and Bidirectional off, yields
        /// NameFilter=a, NameFilter=b and Promiscuous=true.
        /// </summary>
        private Uri GetParameterizedUri(Uri uri, IEventWebSocketOptions options)
        {            
            var builder = new UriBuilder(uri);
            var existing = QueryHelpers.ParseQuery(builder.Query).ToDictionary();
    
            if (options.Promiscuous)
            {
                // When the option is enabled, any value the URI already had for this key is
                // replaced by a single "true". When it is disabled, an existing value in the URI
                // is left untouched.
                existing.Remove(nameof(options.Promiscuous));
                existing[nameof(options.Promiscuous)] = "true";
            }
            if (options.Bidirectional)
            {
                existing.Remove(nameof(options.Bidirectional));
                existing[nameof(options.Bidirectional)] = "true";
            }
            
            // The default "*" adds nothing. Any other filter is appended to the values already
            // present, so several NameFilter parameters may be sent.
            if (options.NameFilter != "*")
                existing[nameof(options.NameFilter)] = existing.TryGetValue(nameof(options.NameFilter), out var current) ? StringValues.Concat(current, options.NameFilter) : options.NameFilter;

            var final = new StringBuilder();
            // Flattens each key into one key=value pair per value, so a multi-valued key repeats
            // in the output.
            foreach (var kvp in 
                from kvp in existing
                from v in kvp.Value
                select (kv: kvp.Key, v))
            {
                if (final.Length > 0)
                    final.Append('&');
                // Both keys and values are percent-encoded with UrlEncoder.Default. The rebuilt
                // string then replaces the whole original query.
                final.Append(UrlEncoder.Default.Encode(kvp.kv));
                final.Append('=');
                final.Append(UrlEncoder.Default.Encode(kvp.v));
            }

            builder.Query = final.ToString();

            return builder.Uri;
        }

        private Task OnEventReceived(IWebSocketClient sender, MutableEvent @event)
        {
            // Nested JSON containers in Data are turned into plain dictionaries and lists before
            // local handlers see the event.
            var realEvent = @event.ToEvent();
            // Local registrations get the event first. Only after this are the MessageReceived
            // subscribers started.
            _eventService.SendEvent(realEvent);

            // Starts every subscriber and returns a task that completes when all of them have.
            // With no subscribers, it is already complete, and a faulting handler faults the
            // combined task.
            return Task.WhenAll(
                _messageReceivedHandlers.Select(
                    h => h(this, realEvent)));
        }

        private void OnExceptionReceived(IWebSocketClient sender, ExceptionInfo info)
        {
            InternalExceptionReceived?.Invoke(this, info);
        }

        private void OnInvalidDataReceived(IWebSocketClient sender, byte[] info)
        {
            InternalInvalidDataReceived?.Invoke(this, info);
        }

        private void OnConnectionUpdated(IWebSocketClient sender, ConnectionInfo info)
        {
            InternalConnectionUpdated?.Invoke(this, info);
        }

        /// <summary>
        /// Only MessageReceived is detached from the inner client. The close task is started
        /// without being awaited, and disposing the local service ends local registrations.
        /// </summary>
        public void Dispose()
        {
            _client.MessageReceived -= OnEventReceived;
            if (_client.IsOpen)
                _client.CloseAsync().Touch();
            _eventService.Dispose();
        }

        /// <inheritdoc/>
        public event Action OnStatisticsChanged
        {
            add => _eventService.OnStatisticsChanged += value;
            remove => _eventService.OnStatisticsChanged -= value;
        }
        /// <inheritdoc/>
        public EventStatistics Statistics => _eventService.Statistics;

        /// <inheritdoc/>
        public void Register(EventFilter filter, Action<Event> onEvent)
        {
            // Registration is purely local and is not sent to the server. The filter therefore
            // applies only to events already delivered over the socket.
            _eventService.Register(filter, onEvent);
        }

        /// <inheritdoc/>
        public void Deregister(EventFilter filter, Action<Event> onEvent)
        {
            _eventService.Deregister(filter, onEvent);
        }

        /// <inheritdoc/>
        public void SendEvent(Event message) => SendAsync(message).Touch();

        /// <summary>
        /// A version of <see cref="Event"/> that's completely open - all members are settable and all property types
        /// are not sealed/readonly.
        /// </summary>
        [DataContract(Name = "Event", Namespace = "")]
        [RefactorIdea(Description = new[] { "Add attribute to indicate data contracts that need all known types declared" })]
        [KnownType(typeof(ReadOnlyDictionary<string,object>))]
        [KnownType(typeof(Dictionary<string,object>))]
        [KnownType(typeof(MultiLingualText))]
        [KnownType(typeof(Status))]
        [KnownType(typeof(Parameters.ValueTypes))]
        [KnownType(typeof(Period))]
        [KnownType(typeof(SerializableType))]
        [KnownType(typeof(BinaryAudio))]
        [KnownType(typeof(Parameters.SimpleTypedValue))]
        [KnownType(typeof(char))]
        [KnownType(typeof(decimal))]
        [KnownType(typeof(bool))]
        [KnownType(typeof(int))]
        [KnownType(typeof(long))]
        [KnownType(typeof(byte[]))]
        [KnownType(typeof(Guid))]
        [KnownType(typeof(string))]
        [KnownType(typeof(TimeSpan))]
        [KnownType(typeof(DateTime))]
        [KnownType(typeof(System.Xml.Linq.XElement))]
        [KnownType(typeof(Parameters.Dictionary))]
        [KnownType(typeof(Parameters.Collection))]
        [KnownType(typeof(Location.LocationInfo))]
        [KnownType(typeof(Parameters.RecurrenceInfo))]
        [KnownType(typeof(Uri))]
        [KnownType(typeof(Parameters.CustomizedReference))]
        [KnownType(typeof(Parameters.MediaFormat))]
        [KnownType(typeof(Parameters.Parameter))]
        [KnownType(typeof(Parameters.Parameter<char>))]
        [KnownType(typeof(Parameters.Parameter<decimal>))]
        [KnownType(typeof(Parameters.Parameter<bool>))]
        [KnownType(typeof(Parameters.Parameter<int>))]
        [KnownType(typeof(Parameters.Parameter<long>))]
        [KnownType(typeof(Parameters.Parameter<byte[]>))]
        [KnownType(typeof(Parameters.Parameter<Guid>))]
        [KnownType(typeof(Parameters.Parameter<string>))]
        [KnownType(typeof(Parameters.Parameter<TimeSpan>))]
        [KnownType(typeof(Parameters.Parameter<DateTime>))]
        [KnownType(typeof(Parameters.Parameter<System.Xml.Linq.XElement>))]
        [KnownType(typeof(Parameters.Parameter<Parameters.Dictionary>))]
        [KnownType(typeof(Parameters.Parameter<Parameters.Collection>))]
        [KnownType(typeof(Parameters.Parameter<Location.LocationInfo>))]
        [KnownType(typeof(Parameters.Parameter<Parameters.RecurrenceInfo>))]
        [KnownType(typeof(Parameters.Parameter<Uri>))]
        [KnownType(typeof(Parameters.Parameter<Parameters.CustomizedReference>))]
        [KnownType(typeof(Parameters.Parameter<Parameters.MediaFormat>))]
        [KnownType(typeof(Parameters.TypedValue))]
        [KnownType(typeof(Parameters.TypedValue<char>))]
        [KnownType(typeof(Parameters.TypedValue<decimal>))]
        [KnownType(typeof(Parameters.TypedValue<bool>))]
        [KnownType(typeof(Parameters.TypedValue<int>))]
        [KnownType(typeof(Parameters.TypedValue<long>))]
        [KnownType(typeof(Parameters.TypedValue<byte[]>))]
        [KnownType(typeof(Parameters.TypedValue<Guid>))]
        [KnownType(typeof(Parameters.TypedValue<string>))]
        [KnownType(typeof(Parameters.TypedValue<TimeSpan>))]
        [KnownType(typeof(Parameters.TypedValue<DateTime>))]
        [KnownType(typeof(Parameters.TypedValue<System.Xml.Linq.XElement>))]
        [KnownType(typeof(Parameters.TypedValue<Parameters.Dictionary>))]
        [KnownType(typeof(Parameters.TypedValue<Parameters.Collection>))]
        [KnownType(typeof(Parameters.TypedValue<Parameters.Parameter>))]
        [KnownType(typeof(Parameters.TypedValue<Location.LocationInfo>))]
        [KnownType(typeof(Parameters.TypedValue<Parameters.RecurrenceInfo>))]
        [KnownType(typeof(Parameters.TypedValue<Uri>))]
        [KnownType(typeof(Parameters.TypedValue<Parameters.CustomizedReference>))]
        [KnownType(typeof(Parameters.TypedValue<Parameters.MediaFormat>))]
        internal sealed class MutableEvent
        {
            [DataMember] public Guid Id { get; set; }
            [DataMember] public string Name { get; set; }
            [DataMember] public Guid ClientId { get; set; }
            [DataMember] public DateTime IssuedAt { get; set; }
            /// <summary>
            /// After deserialization, the values here may still be JObject or JArray tokens.
            /// ToEvent normalises them.
            /// </summary>
            [DataMember] public IDictionary<string, object> Data { get; set; }

            /// <summary>
            /// Copies the fields one by one. Data is assigned by reference, so it is the same
            /// dictionary object the event holds.
            /// </summary>
            public static MutableEvent FromEvent(Event ev)
            {
                return new MutableEvent
                       {
                           Id = ev.Id, Name = ev.Name, ClientId = ev.ClientId, IssuedAt = ev.IssuedAt, Data = ev.Data
                       };
            }

            /// <summary>
            /// Rebuilds the dictionary recursively with InvariantCultureIgnoreCase keys, so keys
            /// that differ only in case collapse into one and the later value wins. For example,
            /// Name=1 followed by name=2 leaves a single entry holding 2. Nested dictionaries,
            /// JObject and JArray values are converted, and anything else is kept as it is.
            /// </summary>
            private static IDictionary<string, object> ToDictionary(IDictionary<string, object> dict)
            {
                var ret = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                foreach (var kvp in dict)
                {
                    var val = kvp.Value;
                    val = val switch
                    {
                        IDictionary<string, object> dict1 => ToDictionary(dict1),
                        JArray ja => ToList(ja),
                        JObject jo => ToDictionary(jo),
                        _ => val
                    };
                    ret[kvp.Key] = val;
                }
                return ret;
            }
            /// <summary>
            /// Unwraps JSON tokens: a JValue becomes its underlying CLR value, so a JSON integer 5
            /// becomes the long 5. Arrays and objects recurse, and any other listed token kind is
            /// kept as the token itself.
            /// </summary>
            private static IDictionary<string, object> ToDictionary(JObject jobject)
            {
                var ret = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                foreach (var kvp in jobject)
                {
                    object val = kvp.Value;
                    val = val switch
                    {
                        JArray jo => ToList(jo),
                        JObject jo => ToDictionary(jo),
                        JValue jv => jv.Value,
                        JConstructor or JProperty or JContainer or JConstructor or JProperty or JContainer or JRaw or
                            JValue => val,
                        _ => throw new ArgumentOutOfRangeException("val")
                    };

                    ret[kvp.Key] = val;
                }
                return ret;
            }
            /// <summary>
            /// Same conversion for arrays, keeping element order. For example, [1,[2]] becomes a
            /// list holding 1 and a nested list holding 2.
            /// </summary>
            private static List<object> ToList(JArray array)
            {
                var ret = new List<object>();
                foreach (var obj in array)
                {
                    var v = (object)obj;
                    switch (v)
                    {
                        case JArray jo:
                            v = ToList(jo);
                            break;
                        case JObject jo:
                            v = ToDictionary(jo);
                            break;
                        case JValue jv:
                            v = jv.Value;
                            break;
                        default:
                            // Tokens of the other listed kinds are added unchanged. Only a value
                            // outside these kinds throws.
                            if (v is not (JObject or JArray or JConstructor or JProperty or JContainer or JConstructor
                                or JProperty or JContainer or JRaw or JValue))
                                throw new ArgumentOutOfRangeException("val");
                            break;
                    }
                    ret.Add(v);
                }
                return ret;
            }

            public Event ToEvent()
            {
                // Data must be set here, because ToDictionary enumerates it. The event is built
                // from this fresh top-level copy, so keys added to Data later do not reach it.
                var val = ToDictionary(Data);
                return new Event(Id, Name, ClientId, IssuedAt, DictionaryExtensions.AsReadOnly(val), null);
            }
        }
    }
}
