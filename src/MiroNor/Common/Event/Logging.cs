/*
 * Logging helpers for the event module. Diagnostic writers at several levels are each bound to a
 * fixed numeric id, and formatted entries cover registrations, sends, received and sent messages,
 * and channel status; structured warnings carry exception text. IsEnabled maps a writer method
 * back to its id by name, so callers can skip costly formatting. Create and CreateChild attach the
 * name held in Module to new log contexts.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Xml.Linq;

using MiroNor.Common.Annotations;
using MiroNor.Common.Collections;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;

namespace MiroNor.Common.Event {
    public static class Logging {
        /// <summary>
        /// Passed as the module name by Create and CreateChild below.
        /// </summary>
        public static readonly string Module = "MiroNor.Common.Event";

        internal static void LogDiagRegister(this ILogContext log, EventFilter filter) {
            log.UserActionFunctional("Registered for events matched by {0}.", filter);
        }

        internal static void LogDiagDeregister(this ILogContext log, EventFilter filter) {
            log.UserActionFunctional("Deregistered for events matched by {0}.", filter);
        }

        internal static void LogDiagSendingEvent(this ILogContext log, Event ev) {
            // Formatting every data entry is skipped unless the id used by UserActionFunctional is
            // enabled.
            if (!log.IsEnabled(UserActionFunctional))
                return;

            string data = ev.Data.FormatRecursive("{0}: {1}", ", ");
            // The arguments are ordered so that {1} receives the formatted data and {2} the client
            // id.
            log.UserActionFunctional("Sending event {0} (ClientId={2}, Data={1}).", ev, data, ev.ClientId);
        }

        internal static void LogDiagEventSent(this ILogContext log, Event ev, int listenerCount) {
            // Logs only the event id, not the whole event, at the Detailed level.
            log.UserActionDetailed("Sent event {0} to {1} listeners.", ev.Id, listenerCount);
        }

        internal static void LogDiagReceivedMessage(this ILogContext log, string action, Guid origin, int? correlation) {
            // A missing correlation is shown as "?". Example: correlation 7 with action A logs "7
            // received message A from" followed by the origin.
            string correlationName = !correlation.HasValue ? "?" : correlation.ToString();

            log.ClientServerOperationDetailed("{0} received message {1} from {2}", correlationName, action, origin);
        }

        internal static void LogDiagReceivedMessage(this ILogContext log, string action, int? correlation) {
            string correlationName = !correlation.HasValue ? "?" : correlation.ToString();

            log.ClientServerOperationDetailed("{0} received message {1}", correlationName, action);
        }

        /// <summary>
        /// Takes the correlation and action from the header. A missing correlation prints "?".
        /// </summary>
        internal static void LogDiagSendingMessage(this ILogContext log, Header messageHeader) { 
            var correlation = messageHeader.Correlation;
            string correlationName = !correlation.HasValue ? "?" : correlation.ToString();

            log.ClientServerOperationDetailed(
                "{0} sending message {1}",
                correlationName,
                messageHeader.Action);
        }

        /// <summary>
        /// The count is the number of direct child elements of xmlEvents, and the action name is
        /// fixed to "SendEvent".
        /// </summary>
        internal static void LogDiagSendingEventMessage(this ILogContext log, XElement xmlEvents, int? correlation) {
            string correlationName = !correlation.HasValue ? "?" : correlation.ToString();

            log.ClientServerOperationDetailed(
                "{0} sending message {1} with {2} events",
                correlationName,
                "SendEvent",
                xmlEvents.Elements().Count());
        }

        internal static void LogDiagClientTimedOut(this ILogContext log) {
            log.ClientServerOperationFunctional("client timed out");
        }

        internal static void LogDiagClientDisconnected(this ILogContext log) {
            log.ClientServerOperationFunctional("client disconnected");
        }

        internal static void LogDiagQueuedEventForClient(this ILogContext log) {
            log.ClientServerOperationVerbose("queued new event for client");
        }

        internal static void LogDiagChannelConnectionStatusChanged(this ILogContext log, ConnectionStatus channelConnectionStatus) {
            // The last error is included only for the Faulted state.
            if (channelConnectionStatus.State == CommunicationState.Faulted) {
                log.ClientServerOperationVerbose("channel connection status has become Faulted with exception {0}", channelConnectionStatus.LastError);
            } else {
                log.ClientServerOperationVerbose("channel connection status has become {0}", channelConnectionStatus.State);
            }
        }

        internal static void LogDiagChannelFault(this ILogContext log, FaultException error) {
            log.ClientServerOperationVerbose("channel received a fault: {0}", error);
        }

        /// <summary>
        /// Adds the Module name to the child context.
        /// </summary>
        internal static ILogContext CreateChild([NotNull] this ILogContext parent, [NotNull] string title) {
            return parent.CreateChild(Module, title);
        }

        internal static ILogContext Create([NotNull] this ILogContextFactory logFactory, [NotNull] string title) {
            return logFactory.Create(Module, title);
        }

        /// <summary>
        /// The delegate's method name selects the diagnostic id, so these ids must match the ones
        /// in the writer methods below, and any other method throws InvalidOperationException.
        /// Example: passing UserActionDetailed checks id 1001. Both Debug writers report false
        /// whatever the configuration.
        /// </summary>
        public static bool IsEnabled([NotNull] this ILogContext log, [NotNull] Action<ILogContext, string, object[]> diagMethod) {
            switch (diagMethod.Method.Name) {
                case "UserActionFunctional":
                    return log.IsDiagnosticEnabled(1000);
                case "UserActionDetailed":
                    return log.IsDiagnosticEnabled(1001);
                case "UserActionVerbose":
                    return log.IsDiagnosticEnabled(1002);
                case "UserActionDebug":
                    return false;

                case "ClientServerOperationFunctional":
                    return log.IsDiagnosticEnabled(1005);
                case "ClientServerOperationDetailed":
                    return log.IsDiagnosticEnabled(1006);
                case "ClientServerOperationVerbose":
                    return log.IsDiagnosticEnabled(1007);
                case "ClientServerOperationDebug":
                    return false;

                default:
                    throw new InvalidOperationException("Only the diagnostic methods of this class are supported.");
            }
        }

        /// <summary>
        /// Stores the exception message and its full ToString text as separate fields under warning
        /// id 1000.
        /// </summary>
        public static void WarnMisbehavingListener([NotNull] this ILogContext log, Exception exception) {
            log.LogWarning(1000, new ListDictionary<string, object> {
                { "message", exception.Message },
                { "details", exception.ToString() },
            });
        }

        /// <summary>
        /// Adds the client id, as a string, and the correlation, which may be null, beside the
        /// message and details under warning id 1001.
        /// </summary>
        public static void WarnExceptionOnReply([NotNull] this ILogContext log, Exception exception, Maybe<Guid> clientId, int? correlation) {
            log.LogWarning(1001, new ListDictionary<string, object> {
                { "clientId", clientId.GetValueOrDefault().ToString() },
                { "correlation", correlation },
                { "message", exception.Message },
                { "details", exception.ToString() },
            });
        }

        /// <summary>
        /// Same fields as WarnMisbehavingListener, under warning id 1002.
        /// </summary>
        public static void WarnSerializationException([NotNull] this ILogContext log, Exception exception) {
            log.LogWarning(1002, new ListDictionary<string, object> {
                { "message", exception.Message },
                { "details", exception.ToString() },
            });
        }

        /// <summary>
        /// User-action writers use ids 1000 to 1003 and client-server writers 1005 to 1008; no
        /// writer uses 1004.
        /// </summary>
        [StringFormatMethod("format")]
        public static void UserActionFunctional([NotNull] this ILogContext log, [NotNull] string format, [NotNull] params object[] args) {
            log.LogDiagnostics(1000, format, args);
        }

        [StringFormatMethod("format")]
        public static void UserActionDetailed([NotNull] this ILogContext log, [NotNull] string format, [NotNull] params object[] args) {
            log.LogDiagnostics(1001, format, args);
        }

        [StringFormatMethod("format")]
        public static void UserActionVerbose([NotNull] this ILogContext log, [NotNull] string format, [NotNull] params object[] args) {
            log.LogDiagnostics(1002, format, args);
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this writer are removed unless the calling
        /// code is built with DEBUG defined, and IsEnabled reports false for it.
        /// </summary>
        [Conditional("DEBUG")]
        [StringFormatMethod("format")]
        public static void UserActionDebug([NotNull] this ILogContext log, [NotNull] string format, [NotNull] params object[] args) {
            log.LogDiagnostics(1003, format, args);
        }

        [StringFormatMethod("format")]
        public static void ClientServerOperationFunctional([NotNull] this ILogContext log, [NotNull] string format, [NotNull] params object[] args) {
            log.LogDiagnostics(1005, format, args);
        }

        [StringFormatMethod("format")]
        public static void ClientServerOperationDetailed([NotNull] this ILogContext log, [NotNull] string format, [NotNull] params object[] args) {
            log.LogDiagnostics(1006, format, args);
        }

        [StringFormatMethod("format")]
        public static void ClientServerOperationVerbose([NotNull] this ILogContext log, [NotNull] string format, [NotNull] params object[] args) {
            log.LogDiagnostics(1007, format, args);
        }

        /// <summary>
        /// Conditional on DEBUG like UserActionDebug, and IsEnabled likewise reports false for it.
        /// </summary>
        [Conditional("DEBUG")]
        [StringFormatMethod("format")]
        public static void ClientServerOperationDebug([NotNull] this ILogContext log, [NotNull] string format, [NotNull] params object[] args) {
            log.LogDiagnostics(1008, format, args);
        }
    }
}
