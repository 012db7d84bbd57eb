/*
 * Adds a shortcut over IRegistrationService.GetLogsAsync for fetching a single log name.
 */
using MiroNor.Common.Net;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.DeviceRegistration.API.Common.Device;

namespace MiroNor.DeviceRegistration.API.Common.Extensions
{
    public static class RegistrationServiceExtensions
    {
        public static async Task<string> GetLastLogAsync(this IRegistrationService service)
        {
            var optionalArguments = new OptionalArguments();
            optionalArguments.Set(new OptionalArguments.Paging
            {
                Take = 1
            });
            optionalArguments.Set(new OptionalArguments.Sorting
            {
                OrderDescending = true
            });

            // Asks for one name in descending order and returns it. When the registration has no
            // logs it returns null, because FirstOrDefault on an empty sequence gives null.
            return (await service.GetLogsAsync(optionalArguments).ConfigureAwait(false)).FirstOrDefault();
        }
    }
}
