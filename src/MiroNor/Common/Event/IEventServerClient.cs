/*
 * Describes one client of a server: its id, the owning server's id, its event service, and two
 * separate statistics, one general and one for delivery.
 */
using System;

namespace MiroNor.Common.Event
{
    public interface IEventServerClient
    {
        Guid Id { get; }

        Guid ServerId { get; }

        IEventService EventService { get; }

        EventStatistics Statistics { get; }

        EventStatistics DeliveryStatistics { get; }
    }
}
