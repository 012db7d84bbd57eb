/*
 * Registrar contract: it raises events on registration, failure and deregistration, exposes
 * registration state, and gets or refreshes a token whose argument defaults to null.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Device;

namespace MiroNor.DeviceRegistration.Portable
{
	public interface IDeviceRegistrar : IRegistrar
	{
		event Action Registered;
		event Action RegistrationFailed;
		event Action Deregistered;
		bool IsRegistered { get; }
		Task<bool> TryRegisterAsync();
		Task<bool> Unregister();
		bool TryGetToken(out string token);
		Task<bool> TryUpdateTokenAsync(string token = null);
	}
}
