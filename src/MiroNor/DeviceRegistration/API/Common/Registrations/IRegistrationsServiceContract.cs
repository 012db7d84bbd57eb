/*
 * Web service contract for managing any device registration by id, under the registrations route
 * and secured by API key. Every GET requires the Reader role, and every POST or DELETE requires
 * Contributor. Ids, names and sample types come from path segments, while parameters that appear
 * in no template, such as the status and the parameter list, are read from the request body.
 * Paging, sorting and filtering are declared by OptArgs attributes rather than by method
 * parameters, and the client side of this contract is IRegistrationsService.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using MiroNor.Authorization.Common;
using MiroNor.Common.Net;
using MiroNor.DeviceRegistration.Common;
using Module = MiroNor.DeviceRegistration.Common.Module;
using MiroNor.DeviceRegistration.Common.Model;

namespace MiroNor.DeviceRegistration.API.Common.Registrations
{
    /// <summary>
    /// Versions 1.0 through 1.3 are listed. Each operation's MinorVersion is 0, except
    /// UpdateStatusAsync with 1 and UpdateOwnerAsync with 2.
    /// </summary>
    [Version(1, 0)]
    [Version(1, 1)]
    [Version(1, 2)]
    [Version(1, 3)]
    [RouteHint("registrations")]
    [ServiceContract(Name = "RegistrationsService")]
    [Summary("Service to manage device registrations.")]
    [SecuredBy(SecuredByAttribute.Types.ApiKey)]
    public interface IRegistrationsServiceContract
    {
        // Get(Reader)
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "")]
        [AllowedRoles(Module.Roles.Reader)]
        [OptArgs(typeof(RegistrationFilter))]
        [OptArgs(typeof(OptionalArguments.Sorting))]
        [OptArgs(typeof(OptionalArguments.Paging))]
        [Summary("Get all registrations.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task<IEnumerable<Registration>> GetAsync();

        /// <summary>
        /// The same path serves GET here and DELETE in DeleteAsync; only the HTTP method tells them
        /// apart.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{deviceRegistrationId}")]
        [AllowedRoles(Module.Roles.Reader)]
        [Summary("Get a registration by device registration id.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task<Registration> GetByIdAsync(System.Guid deviceRegistrationId);

        /// <summary>
        /// The name is the second path segment, so it travels in the URL and must fit in a single
        /// segment.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{deviceRegistrationId}/{name}")]
        [AllowedRoles(Module.Roles.Contributor)]
        [Summary("Update registration's name by device registration id.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task UpdateNameAsync(System.Guid deviceRegistrationId, string name);

        /// <summary>
        /// status is absent from the template, so it is taken from the request body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{deviceRegistrationId}/status")]
        [AllowedRoles(Module.Roles.Contributor)]
        [Summary("Update registration's status by device registration id.")]
        [MinorVersion(1, "Initial version")]
        System.Threading.Tasks.Task UpdateStatusAsync(System.Guid deviceRegistrationId, RegistrationStatus status);

        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{deviceRegistrationId}")]
        [AllowedRoles(Module.Roles.Contributor)]
        [Summary("Remove a registration by device registration id.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task DeleteAsync(System.Guid deviceRegistrationId);

        /// <summary>
        /// Returns the two-level map that the device contract's SendSettingsAsync posts.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{deviceRegistrationId}/settings")]
        [AllowedRoles(Module.Roles.Reader)]
        [Summary("Get registration settings with the specified deviceRegistrationId.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task<IDictionary<string, IDictionary<string, object>>> GetSettingsAsync(
            System.Guid deviceRegistrationId);

        /// <summary>
        /// Reads typed RegistrationParameter2 values, while AddOrUpdateParametersAsync, a POST on
        /// the same path, takes text-valued RegistrationParameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{deviceRegistrationId}/parameters")]
        [AllowedRoles(Module.Roles.Reader)]
        [OptArgs(typeof(OptionalArguments.Sorting))]
        [OptArgs(typeof(OptionalArguments.Filtering))]
        [OptArgs(typeof(OptionalArguments.Paging))]
        [Summary("Get registration parameters with the specified deviceRegistrationId.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task<IEnumerable<RegistrationParameter2>> GetParametersAsync(
            System.Guid deviceRegistrationId);

        /// <summary>
        /// The device-side counterpart is GetLogsAsync in the device contract, which lists the logs
        /// of the current registration without an id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{deviceRegistrationId}/logs")]
        [AllowedRoles(Module.Roles.Reader)]
        [OptArgs(typeof(OptionalArguments.Sorting))]
        [OptArgs(typeof(OptionalArguments.Filtering))]
        [OptArgs(typeof(OptionalArguments.Paging))]
        [Summary("Get log files names for registration with the specified id.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task<IEnumerable<string>> GetLogsAsync(System.Guid deviceRegistrationId);

        /// <summary>
        /// Returns only the bytes; the name the client needs is the logFileName it asked for.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{deviceRegistrationId}/logs/{logFileName}")]
        [AllowedRoles(Module.Roles.Reader)]
        [Summary("Download log by name for registration with the specified id.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task<byte[]> GetLogFileAsync(System.Guid deviceRegistrationId, string logFileName);

        /// <summary>
        /// Shares its path with the download. DELETE selects removal, and it needs Contributor
        /// rather than Reader.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{deviceRegistrationId}/logs/{logFileName}")]
        [AllowedRoles(Module.Roles.Contributor)]
        [Summary("Remove log by log name from registration with the specified id.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task DeleteLogAsync(System.Guid deviceRegistrationId, string logFileName);

        /// <summary>
        /// The parameter collection is the request body, with one RegistrationParameter per name
        /// and text value.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{deviceRegistrationId}/parameters")]
        [AllowedRoles(Module.Roles.Contributor)]
        [Summary("Add or update parameters from registration with the specified deviceRegistrationId")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task AddOrUpdateParametersAsync(System.Guid deviceRegistrationId, IEnumerable<RegistrationParameter> parameters);

        /// <summary>
        /// Takes no body; the POST to this path is itself the signal.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{deviceRegistrationId}/lifeSign")]
        [AllowedRoles(Module.Roles.Contributor)]
        [Summary("Reporting a Life Sign from registration with the specified deviceRegistrationId")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task LifeSignAsync(System.Guid deviceRegistrationId);

        /// <summary>
        /// sampleType is parsed from a path segment into the StatisticsSampleType enum. The results
        /// are Registrations.StatisticsSample, each holding one typed value, not the multi-value
        /// samples of the statistics contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{deviceRegistrationId}/statistics/{sampleType}")]
        [AllowedRoles(Module.Roles.Reader)]
        [OptArgs(typeof(OptionalArguments.Sorting))]
        [OptArgs(typeof(OptionalArguments.Filtering))]
        [OptArgs(typeof(OptionalArguments.Paging))]
        [Summary("Get statistics of the registration with the specified id and sampleType.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task<IEnumerable<StatisticsSample>> GetStatisticsSamplesAsync(
            System.Guid deviceRegistrationId,
            StatisticsSampleType sampleType);

        /// <summary>
        /// Both the registration and the new owner are Guids taken from the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{deviceRegistrationId}/owner/{userId}")]
        [AllowedRoles(Module.Roles.Contributor)]
        [Summary("Update manual registration's owner based on the specified deviceRegistrationId and userId.")]
        [MinorVersion(2, "Initial version")]
        System.Threading.Tasks.Task UpdateOwnerAsync(System.Guid deviceRegistrationId, System.Guid userId);
    }
}
