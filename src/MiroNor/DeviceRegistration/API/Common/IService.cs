/*
 * Aggregates the device, registrations and statistics client interfaces under the module's route
 * key "dr", and also exposes each part through its own property.
 */
using MiroNor.Common.Net;
using MiroNor.DeviceRegistration.API.Common.Device;
using MiroNor.DeviceRegistration.API.Common.Registrations;
using MiroNor.DeviceRegistration.API.Common.Statistics;
using MiroNor.DeviceRegistration.Common;

namespace MiroNor.DeviceRegistration.API.Common
{
    [RouteHint(Module.ModuleKey)]
    public interface IService : IRegistrationService, IRegistrationsService, Statistics.IService
    {
        IRegistrationService RegistrationService { get; }

        IRegistrationsService RegistrationsService { get; }

        /// <summary>
        /// The name is qualified because the bare IService would mean this interface.
        /// </summary>
        Statistics.IService StatisticsService { get; }
    }
}
