/*
 * Forwards register and unregister calls to the registration service, routing both through one
 * DelegateQueue instance and returning the task that DoAsync produces.
 */
using System.Threading.Tasks;
using MiroNor.Common.Utils;
using MiroNor.DeviceRegistration.API.Common;
using MiroNor.DeviceRegistration.API.Common.Device;

namespace MiroNor.DeviceRegistration.Portable
{
    public class DeviceRegistration : IDeviceRegistration
    {
        private readonly IRegistrationService _service;
        /// <summary>
        /// Shared by Register and Unregister, so both kinds of call go through the same queue.
        /// </summary>
        private readonly DelegateQueue _syncContext = new DelegateQueue();

        public DeviceRegistration(IRegistrationService service)
        {
            _service = service;
        }

        public Task<RegistrationResponse> Register(RegistrationData data)
        {
            return _syncContext.DoAsync(() => _service.RegisterAsync(data));
        }

        public Task Unregister()
        {
            return _syncContext.DoAsync(() => _service.MarkAsUnregisteredAsync());
        }
    }
}
