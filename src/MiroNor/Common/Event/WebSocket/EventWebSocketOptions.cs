/*
 * Holds the options of an event WebSocket connection and builds them from connection parameters: a
 * name filter defaulting to "*", and two flags defaulting to false.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using MiroNor.Common.Net.WebSocket;
using System.Collections.Generic;

namespace MiroNor.Common.Event.WebSocket
{
    public sealed class EventWebSocketOptions :
        IEventWebSocketOptions,
        IWebSocketConnectionParameters
    {
        public EventWebSocketOptions() { NameFilter = "*"; }

        public EventWebSocketOptions(IDictionary<string, string> parameters)
        {
            // NameFilter takes precedence over EventFilter when both keys are present.
            NameFilter = parameters.TryGetValue("NameFilter", out var nameFilter) ||
                         parameters.TryGetValue("EventFilter", out nameFilter)
                ? nameFilter
                : "*";
            // True only when the key is present and its value parses as a boolean true, such as
            // "true" or "True"; any other value gives false.
            Promiscuous = parameters.TryGetValue("Promiscuous", out var promiscuous)
                          && bool.TryParse(promiscuous, out var isPromiscuous) && isPromiscuous;
            Bidirectional = parameters.TryGetValue("Bidirectional", out var bidirectional)
                            && bool.TryParse(bidirectional, out var isBidirectional) && isBidirectional;
        }

        public string NameFilter { get; set; }
        public bool Promiscuous { get; set; }
        public bool Bidirectional { get; set; }
        public bool AreValid() => !string.IsNullOrWhiteSpace(NameFilter);

        public static EventWebSocketOptions From(NameValueCollection parameters)
        {
            return new EventWebSocketOptions(
                parameters.AllKeys.ToDictionary(k => k, k => parameters[k], StringComparer.InvariantCultureIgnoreCase));
        }
    }
}
