/*
 * Notification events that carry a text Message. Each name is one constant plus a suffix, so the
 * error, warning and message variants share a prefix; for example, NotifyErrorEvent is named
 * "com.mironor.event.notify.error".
 */
using System;

namespace MiroNor.Common.Event {
    public class NotifyEvent : EventPrototype {
        // ReSharper disable once InconsistentNaming
        private const string ConstEventName = "com.mironor.event.notify";

        /// <summary>
        /// error: true turns any compiled call into a build error, while reflection can still
        /// invoke the constructor.
        /// </summary>
        [Obsolete("This constructor is only used for reflection.", error: true)]
        public NotifyEvent() : base(ConstEventName) { }

        [Obsolete("This constructor is only used for reflection.", error: true)]
        protected NotifyEvent(string eventNamePostFix) : base(ConstEventName + eventNamePostFix) { }

        /// <summary>
        /// Lets the subclasses append their suffix while still setting the client id and message.
        /// </summary>
        protected NotifyEvent(string eventNamePostFix, Guid clientId, string message) : base(ConstEventName + eventNamePostFix, clientId) {
            Message = message;
        }

        public NotifyEvent(Guid clientId, string message) : base(ConstEventName, clientId) {
            Message = message;
        }

        /// <summary>
        /// Has a public setter, and the parameterless constructors leave it null until it is set.
        /// </summary>
        public string Message { get; set; }
    }

    public sealed class NotifyErrorEvent : NotifyEvent {
        [Obsolete("This constructor is only used for reflection.", error: true)]
        public NotifyErrorEvent() : base(".error") { }

        public NotifyErrorEvent(Guid clientId, string message) : base(".error", clientId, message) { }
    }

    public sealed class NotifyWarningEvent : NotifyEvent {
        [Obsolete("This constructor is only used for reflection.", error: true)]
        public NotifyWarningEvent() : base(".warning") { }

        public NotifyWarningEvent(Guid clientId, string message) : base(".warning", clientId, message) { }
    }

    public sealed class NotifyMessageEvent : NotifyEvent {
        [Obsolete("This constructor is only used for reflection.", error: true)]
        public NotifyMessageEvent() : base(".message") { }

        public NotifyMessageEvent(Guid clientId, string message) : base(".message", clientId, message) { }
    }
}
