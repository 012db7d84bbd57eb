/*
 * Disposable dispatcher contract that takes one Mailing per call to Dispatch.
 */
using System;

namespace MiroNor.Common.Event
{
    public interface IEventDispatcher : IDisposable
    {
        void Dispatch(Mailing mailing);
    }
}
