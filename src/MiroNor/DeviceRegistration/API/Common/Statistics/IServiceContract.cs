/*
 * Web service contract for a registration's statistics samples, under the statistics route at
 * version 1.0 and secured by API key. Reading needs the Reader role and adding needs Contributor.
 * Both use the same {registrationId}/samples path and are told apart by GET or POST. Samples here
 * are Statistics.StatisticsSample, each holding several typed values.
 */
using System.Collections.Generic;
using MiroNor.Common.Net;
using System.ServiceModel;
using MiroNor.Authorization.Common;
using MiroNor.DeviceRegistration.Common;
using Module = MiroNor.DeviceRegistration.Common.Module;
using System.ServiceModel.Web;

namespace MiroNor.DeviceRegistration.API.Common.Statistics
{
    [Version(1, 0)]
    [RouteHint("statistics")]
    [ServiceContract(Name = "RegistrationsStatisticsService")]
    [Summary("Service to manage registrations' statistics.")]
    [SecuredBy(SecuredByAttribute.Types.ApiKey)]
    public interface IServiceContract
    {
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{registrationId}/samples")]
        [AllowedRoles(Module.Roles.Reader)]
        [OptArgs(typeof(OptionalArguments.Sorting))]
        [OptArgs(typeof(OptionalArguments.Filtering))]
        [OptArgs(typeof(OptionalArguments.Paging))]
        [Summary("Gets statistics samples of the registration identified by registrationId.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task<IEnumerable<StatisticsSample>> GetSamplesAsync(System.Guid registrationId);

        /// <summary>
        /// The sample is the request body. With MaxToKeep unset,
        /// AddSampleOptionalArguments.MaxToKeepValue yields 100 as the number of samples to keep
        /// for the registration.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{registrationId}/samples")]
        [AllowedRoles(Module.Roles.Contributor)]
        [OptArgs(typeof(AddSampleOptionalArguments))]
        [Summary("Adds the sample to the registration identified by registrationId.")]
        [Summary("Additionally it removes old samples for registrationId by keeping as much as MaxToKeep.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task AddSampleAsync(System.Guid registrationId, StatisticsSample sample);
    }
}
