/*
 * Binds the forwarding settings and turns them into a live subscription. Setup reads the single
 * optional rule, builds a web event client for the rule's destination, and registers that client's
 * SendEvent on the source for events that pass the rule's name filter. The returned disposable
 * owns both the registration set and the client.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Net;
using static MiroNor.Common.Reflection.ObjectBuilder;
using MiroNor.Common.Utils;

namespace MiroNor.Common.Event.Forwarding
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class EventFilterConfig 
    {
        public Maybe<string> EventName { get; set; }

        public EventFilter ToEventFilter()
        {
            // With no name set, the filter passes every event.
            return EventName.HasValue ? EventFilter.ForName((string)EventName) : EventFilter.Everything;
        }
    }
    
    // ReSharper disable once ClassNeverInstantiated.Global
    public class EventForwardingConfig
    {
        public Maybe<EventForwardingRuleConfig> Rule { get; set; }

        /// <summary>
        /// Yields zero or one rule, because only one Rule can be configured.
        /// </summary>
        [Ignore]
        public IEnumerable<EventForwardingRuleConfig> Rules => Rule.ToEnumerable();
    }

    // ReSharper disable once UnusedMember.Global
    public class EventForwardingRuleConfig : EventFilterConfig
    {
        public WcfEndpointConfig Destination { get; set; }
    }
    
    // ReSharper disable once UnusedMember.Global
    public static class ForwardHelper
    {
        [NotNull]
        public static IDisposable Setup([NotNull] IEventService source, [NotNull] EventForwardingConfig forwardingConfig, [NotNull] ILogContextFactory logFactory)
        {
            // With no rule, an empty disposable is returned so callers can dispose the result the
            // same way in both cases.
            if (!forwardingConfig.Rule.HasValue)
                return new AggregateDisposable();
            
            var registrations = new EventRegistrations(source);

            var rule = forwardingConfig.Rule.Value!;
            // The client is given EventFilter.Nothing as its filter, and only its SendEvent is
            // used here.
            var destination = WebEventClient.FromConfig(rule.Destination, EventFilter.Nothing, logFactory);
            registrations.Add(rule.ToEventFilter(), destination.SendEvent);

            return new AggregateDisposable(registrations, destination);
        }
    }
}
