using System;

namespace MiroNor.Common.Event
{
    /// <summary>
    /// Disposable factory that returns an IEventServerClientBehavior for a given server client.
    /// </summary>
    public interface IEventServerBehavior : IDisposable
    {
        IEventServerClientBehavior ForClient(IEventServerClient client);
    }
}
