/*
 * Contract for registering a device with non-null data, returning the response, and unregistering.
 */
using System.Threading.Tasks;

using MiroNor.Common.Annotations;
using MiroNor.DeviceRegistration.API.Common;

namespace MiroNor.DeviceRegistration.Portable
{
	public interface IDeviceRegistration
	{
		Task<RegistrationResponse> Register([NotNull] RegistrationData data);
		Task Unregister();
	}
}
