/*
 * Four lifecycle callbacks, two around startup and two around shutdown; OnEnding returns a bool.
 */
using MiroNor.Common.Dependencies;

namespace MiroNor.UI.Common.ApplicationLifecycle
{
    public interface IApplicationLifecycleHandler
    {
        void OnStarting();
        void OnStarted();
        bool OnEnding();
        void OnEnded();
    }
}
