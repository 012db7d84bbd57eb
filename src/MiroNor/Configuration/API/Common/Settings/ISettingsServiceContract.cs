/*
 * Declares the single settings endpoint, a GET with cid and appKey in the path and version and
 * platform in the query string, which returns SettingsData. Unlike the company service it has no
 * SecuredBy or AllowedRoles attributes. Its summaries say authenticated callers get more settings
 * and a matching If-None-Match header yields 304.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using MiroNor.Common.Device;
using MiroNor.Common.Net;

namespace MiroNor.Configuration.API.Common.Settings
{
    [Version(minorVersion: 0)]
    [RouteHint("settings")] // <base>/settings
    [ServiceContract(Name = "SettingsService")]
    [Summary("Service which provides settings.")]
    public interface ISettingsServiceContract
    {
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{cid}/{appKey}?version={version}&platform={platform}")] // <BaseUri>/settings/{cid}/{appKey}?version={version}&platform={platform}
        [Summary("Gets the settings based on cid, appKey, version, platform.")]
        [Summary("If the user is authenticated, then it will get unauthenticated and authenticated settings, otherwise only unauthenticated.")]
        [Summary("If the If-None-Match header is equal with the hash of the latest settings then status code 304 is returned,")]
        [Summary("otherwise status code 200 is returned with settings in the body and hash in the ETag header.")]
        [MinorVersion(0, "Added")]
        Task<SettingsData> GetSettingsAsync(string cid, string appKey, string version, OperatingSystems platform);
    }
}
