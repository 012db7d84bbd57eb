/*
 * Cancellable client-side form of the statistics contract. AddSampleAsync carries its options,
 * such as MaxToKeep from AddSampleOptionalArguments, in optionalArguments, and GetSamplesAsync
 * carries its paging, sorting and filtering there too.
 */
using System.Collections.Generic;
using MiroNor.Common.Net;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.DeviceRegistration.API.Common.Statistics
{
    public interface IService
    {
        Task<IEnumerable<StatisticsSample>> GetSamplesAsync(System.Guid registrationId, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken));
        Task AddSampleAsync(System.Guid registrationId, StatisticsSample sample, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
