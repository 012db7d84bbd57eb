/*
 * Declares the app's lifecycle as paired events plus whether the app is started;
 * ICanTriggerAppLifetime declares the matching raise methods.
 */
using System;

namespace MiroNor.Common.Application
{
    public interface IAppLifetime
    {
        bool IsStarted { get; }

        event Action Initializing;
        event Action Initialized;

        event Action Paused;
        event Action Resumed;

        event Action Activated;
        event Action Deactivated;

        event Action Started;
        event Action Stopped;

        event Action Finishing;
        event Action Finished;
    }
}
