/*
 * Exposes EventService.Null under a second, obsolete name; both refer to the same instance.
 */
using System;

namespace MiroNor.Common.Event {
    public static class Null {
        [Obsolete("use EventService.Null instead")]
        public static readonly IEventService EventService = MiroNor.Common.Event.EventService.Null;
    }
}
