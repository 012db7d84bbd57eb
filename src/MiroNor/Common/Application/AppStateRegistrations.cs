/*
 * Accepts state providers and discards them; GetAppState always returns an empty sequence, and
 * Register and Unregister do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Application
{
    public class AppStateRegistrations : IAppStateRegistrations
    {
        public IEnumerable<KeyValuePair<string, ITypedValue>> GetAppState(bool detailed = true)
        {
            return Enumerable.Empty<KeyValuePair<string, ITypedValue>>();
        }

        public void Register(IAppStateProvider provider) { }

        public void Unregister(IAppStateProvider provider) { }
    }
}
