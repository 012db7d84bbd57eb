/*
 * Read-only view that exposes a server's clients as an enumerable sequence.
 */
using System.Collections.Generic;

namespace MiroNor.Common.Event
{
    public interface IEventServer
    {
        IEnumerable<IEventServerClient> Clients { get; }
    }
}
