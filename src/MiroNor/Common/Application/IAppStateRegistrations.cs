/*
 * Declares a registry of app state providers, each yielding named typed values. The registry's
 * GetAppState defaults to detailed output, while a provider's own defaults to brief output.
 */
using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Application
{
    public interface IAppStateProvider
    {
        IEnumerable<KeyValuePair<string, ITypedValue>> GetAppState(bool detailed = false);
    }

    public interface IAppStateRegistrations
    {
        void Register([NotNull]IAppStateProvider provider);

        void Unregister([NotNull]IAppStateProvider provider);

        IEnumerable<KeyValuePair<string, ITypedValue>> GetAppState(bool detailed = true);
    }
}
