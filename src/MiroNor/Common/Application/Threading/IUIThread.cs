/*
 * Declares running an action through the UI thread, with no task returned.
 */
using System;

namespace MiroNor.Common.Application.Threading
{
    public interface IUIThread
    {
        void Run(Action action);
    }
}
