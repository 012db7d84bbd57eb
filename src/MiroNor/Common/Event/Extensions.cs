/*
 * Extension helpers on Event for formatting, typed parameter access through Data, name comparison
 * with a prototype type, and source tagging in Properties under the "EventSource" key.
 */
using System.Linq;

using MiroNor.Common.Config;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Event {
    public static class Extensions {
        public static string Format(this Event ev, string eventFormat, string dataFormat = "", string dataSeparator = "") {
            string data = "";

            // Data is formatted only when a data format is given and eventFormat has a {2} slot.
            // With an empty dataFormat, a {2} slot receives an empty string.
            if (!string.IsNullOrEmpty(dataFormat) && eventFormat.Contains("{2}")) {
                data = ev.Data.FormatRecursive(dataFormat, dataSeparator);
            }

            return string.Format(eventFormat, ev.Name, ev.ClientId, data);
        }

        public static T Get<T>(this Event @event, IParameterDefinition<T> parameter) {
            return parameter.Get(@event.Data);
        }

        public static bool TryGet<T>(this Event @event, IParameterDefinition<T> parameter, out T value) {
            return parameter.TryGet(@event.Data, out value);
        }

        public static Event Set<T>(this Event @event, IParameterDefinition<T> parameter, T value) {
            parameter.Set(@event.Data, value);
            // Returns the same event so that calls can be chained.
            return @event;
        }

        public static bool HasSameNameAs<TEventPrototype>(this Event @event) where TEventPrototype : EventPrototype, new() {
            string name = EventMetaData<TEventPrototype>.EventName;
            return @event.Name == name;
        }

        public static void SetSource(this Event @event, object source) {
            @event.Properties["EventSource"] = source;
        }

        public static bool IsFromSource(this Event @event, object source) {
            if (!@event.Properties.TryGetValue("EventSource", out var supposedSender))
                return false;

            // Both operands are typed object, so this compares references, not values.
            return source == supposedSender;
        }

        public static bool IsLocal(this Event @event) {
            // An event counts as local only when no source was ever set, so SetSource with null
            // also makes it non-local.
            return !@event.Properties.TryGetValue("EventSource", out _);
        }
    }
}
