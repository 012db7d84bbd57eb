/*
 * Declares app pause and resume control: the paused state, its trigger and last change time, async
 * pause and resume events, functions to run before pausing, and two startup-instantiation marker
 * interfaces.
 */
using System;
using System.Threading.Tasks;

namespace MiroNor.Common.Application
{
    public interface IAppControl : MiroNor.Common.Device.IInstantiateAtStartup, MiroNor.Common.Dependencies.IInstantiateAtStartup
    {
        DateTime LastChange { get; }
        string Trigger { get; }
        bool IsPaused { get; }

        event Func<Task> OnPause;
        event Func<Task> OnResume;

        Task<bool> TryPauseAsync(string trigger = null);
        Task<bool> TryResumeAsync(string trigger = null);
        void AddOnBeforePauseFunc(Func<string> func);        
    }
}
