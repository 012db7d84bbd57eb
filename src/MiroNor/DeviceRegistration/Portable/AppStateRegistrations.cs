/*
 * Keeps app-state providers in a set, so a provider added twice is held once, and merges their
 * key/value pairs lazily into one sequence without dropping duplicate keys.
 */
using System.Collections.Generic;
using MiroNor.Common.Application;
using MiroNor.Common.Parameters;

namespace MiroNor.DeviceRegistration.Portable;

public class AppStateRegistrations : IAppStateRegistrations
{
	readonly HashSet<IAppStateProvider> _appStateRegistrations = new();

	public IEnumerable<KeyValuePair<string, ITypedValue>> GetAppState(bool detailed = true)
	{
		foreach (var provider in _appStateRegistrations)
		{
			// A null provider in the set, or a null result from it, yields nothing instead of
			// throwing.
			foreach (var statePair in provider?.GetAppState(detailed) ?? new Dictionary<string, ITypedValue>())
			{
				yield return statePair;
			}
		}
	}
	
	public void Register(IAppStateProvider provider)
	{
		_appStateRegistrations.Add(provider);
	}

	public void Unregister(IAppStateProvider provider)
	{
		_appStateRegistrations.Remove(provider);
	}
}
