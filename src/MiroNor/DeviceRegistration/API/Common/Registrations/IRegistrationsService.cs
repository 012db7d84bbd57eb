/*
 * Cancellable client-side form of the registrations management operations, in which every call
 * except GetAsync names the registration by its Guid. It mirrors IRegistrationsServiceContract,
 * but it adds optionalArguments to the calls that return sequences and wraps the downloaded log
 * bytes in a BinaryFile.
 */
using System;
using MiroNor.Common.Net;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.DeviceRegistration.Common.Model;

namespace MiroNor.DeviceRegistration.API.Common.Registrations
{
    public interface IRegistrationsService
    {
        // Get(Reader)
        Task<IEnumerable<Registration>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken)); 

        Task<Registration> GetByIdAsync(Guid deviceRegistrationId, CancellationToken cancellationToken = default(CancellationToken));
        Task UpdateNameAsync(Guid deviceRegistrationId, string name, CancellationToken cancellationToken = default(CancellationToken));
        Task UpdateStatusAsync(Guid deviceRegistrationId, RegistrationStatus status, CancellationToken cancellationToken = default(CancellationToken));

        Task DeleteAsync(Guid deviceRegistrationId, CancellationToken cancellationToken = default(CancellationToken));

        Task<IDictionary<string, IDictionary<string, object>>> GetSettingsAsync(Guid deviceRegistrationId, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Returns typed RegistrationParameter2 values, while AddOrUpdateParametersAsync takes
        /// text-valued RegistrationParameter. Writing read values back therefore needs each one
        /// converted, for example with the RegistrationParameter constructor that takes a Name and
        /// a TypedValue.
        /// </summary>
        Task<IEnumerable<RegistrationParameter2>> GetParametersAsync(Guid deviceRegistrationId, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Same listing as IRegistrationService.GetLogsAsync, but for any registration named by id.
        /// </summary>
        Task<IEnumerable<string>> GetLogsAsync(Guid deviceRegistrationId, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Unlike the contract, which returns only bytes, the result also carries the file name.
        /// </summary>
        Task<BinaryFile> GetLogFileAsync(Guid deviceRegistrationId, string logFileName, CancellationToken cancellationToken = default(CancellationToken));
        Task DeleteLogAsync(Guid deviceRegistrationId, string logFileName, CancellationToken cancellationToken = default(CancellationToken));

        Task AddOrUpdateParametersAsync(Guid deviceRegistrationId, IEnumerable<RegistrationParameter> parameters, CancellationToken cancellationToken = default(CancellationToken));

        Task LifeSignAsync(Guid deviceRegistrationId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns Registrations.StatisticsSample, with one typed value per sample, for one
        /// sampleType. Statistics.IService.GetSamplesAsync returns the multi-value
        /// Statistics.StatisticsSample instead.
        /// </summary>
        Task<IEnumerable<StatisticsSample>> GetStatisticsSamplesAsync(
            Guid deviceRegistrationId,
            StatisticsSampleType sampleType,
            OptionalArguments optionalArguments = null,
            CancellationToken cancellationToken = default(CancellationToken));

        Task UpdateOwnerAsync(Guid deviceRegistrationId, Guid userId, CancellationToken cancellationToken = default(CancellationToken));
    }
}
