/*
 * Cancellable client-side form of the device-facing registration operations. No method takes a
 * registration id, so each one acts on the current registration, as the contract's routes do.
 */
using MiroNor.Common.Net;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.DeviceRegistration.API.Common.Device
{
    public interface IRegistrationService
    {
        Task<RegistrationResponse> RegisterAsync(RegistrationData model, CancellationToken cancellationToken = default(CancellationToken));
        Task MarkAsUnregisteredAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task SendSettingsAsync(IDictionary<string, IDictionary<string, System.Object>> settings, CancellationToken cancellationToken = default(CancellationToken));
        Task UploadLogAsync(string logFileName, Stream logFile, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Paging, sorting and filtering reach the server through optionalArguments;
        /// GetLastLogAsync builds one with Take 1.
        /// </summary>
        Task<IEnumerable<string>> GetLogsAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
