/*
 * Web service contract for the device's own registration, exposed under the registration route at
 * version 1.0 and secured by API key. Every POST here requires the Contributor role, and the
 * single GET requires Reader. Unlike IRegistrationService, its methods take no cancellation token
 * or OptionalArguments; paging, sorting and filtering are declared with OptArgs attributes
 * instead.
 */
using System.ServiceModel.Web;
using MiroNor.Authorization.Common;
using MiroNor.Common.Net;
using MiroNor.DeviceRegistration.Common;
using Module = MiroNor.DeviceRegistration.Common.Module;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace MiroNor.DeviceRegistration.API.Common.Device
{
    [Version(1, 0)]
    [RouteHint("registration")]
    [ServiceContract(Name = "DeviceRegistrationService")]
    [Summary("Service to interact with the device registrations.")]
    [SecuredBy(SecuredByAttribute.Types.ApiKey)]
    public interface IRegistrationServiceContract
    {
        /// <summary>
        /// An empty UriTemplate maps this POST to the route root, and the model is read from the
        /// request body.
        /// </summary>
        [System.ServiceModel.OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "")]
        [AllowedRoles(Module.Roles.Contributor)]
        [Summary("Create registration with specified model.")]
        [Summary("If deviceRegistrationId is supplied it updates existing registration.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task<RegistrationResponse> RegisterAsync(RegistrationData model);

        [System.ServiceModel.OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "unregister")]
        [AllowedRoles(Module.Roles.Contributor)]
        [Summary("Unregister current registration.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task MarkAsUnregisteredAsync();

        /// <summary>
        /// Settings are a two-level map in which each outer string key points to an inner
        /// string-to-object map. GetSettingsAsync in the registrations contract returns the same
        /// shape for a registration.
        /// </summary>
        [System.ServiceModel.OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "settings")]
        [AllowedRoles(Module.Roles.Contributor)]
        [Summary("Send settings for a device registration.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task SendSettingsAsync(IDictionary<string, IDictionary<string, System.Object>> settings);

        /// <summary>
        /// logFileName comes from the last path segment, so it must fit in one URL segment; the log
        /// content is the raw request body stream.
        /// </summary>
        [System.ServiceModel.OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "logs/{logFileName}")]
        [AllowedRoles(Module.Roles.Contributor)]
        [Summary("Upload log for the current device registration with the specified logFileName.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task UploadLogAsync(string logFileName, Stream logFile);

        [System.ServiceModel.OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "logs")]
        [AllowedRoles(Module.Roles.Reader)]
        [OptArgs(typeof(OptionalArguments.Sorting))]
        [OptArgs(typeof(OptionalArguments.Filtering))]
        [OptArgs(typeof(OptionalArguments.Paging))]
        [Summary("Get logs files names for current registration.")]
        [MinorVersion(0, "Initial version")]
        System.Threading.Tasks.Task<IEnumerable<string>> GetLogsAsync();
    }
}
