/*
 * Declares the HTTP GET endpoints under the companies route: a list of company info, one company's
 * details by cid or alias, and one company application by cid or alias, app key and version. Each
 * operation names the configuration.Access and configuration.Reader roles, and the MinorVersion
 * attributes record which contract minor version added or changed it.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using MiroNor.Authorization.Common;
using MiroNor.Common.Net;

namespace MiroNor.Configuration.API.Common.Company
{
    [Version(minorVersion: 1)]
    [Version(minorVersion: 0)]
    [RouteHint("companies")] // <base>/companies
    [ServiceContract(Name = "CompanyService")]
    [Summary("Service which provides companies info.")]
    [SecuredBy]
    public interface ICompanyServiceContract
    {
        /// <summary>
        /// Takes no parameters; paging, sorting and filtering are declared through the OptArgs
        /// attributes instead. Its template moved from "info" to the empty path in minor version 1.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "")] // <base>/companies
        [AllowedRoles("configuration.Access", "configuration.Reader")]
        [OptArgs(typeof(OptionalArguments.Paging))]
        [OptArgs(typeof(OptionalArguments.Sorting))]
        [OptArgs(typeof(OptionalArguments.Filtering))]
        [Summary("Gets the available companies info.")]
        [MinorVersion(0, "Added")]
        [MinorVersion(1, "Changed the UriTemplate from `info` to ``.")]
        Task<IEnumerable<CompanyInfoContract>> GetCompaniesAsync();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{cidOrAlias}")] // <base>/companies/{cidOrAlias}
        [AllowedRoles("configuration.Access", "configuration.Reader")]
        [Summary("Gets the company by cidOrAlias.")]
        [MinorVersion(1, "Added")]
        Task<CompanyInfoDetailsContract> GetCompanyAsync(string cidOrAlias);

        /// <summary>
        /// Here version is a raw string path segment, while ICompanyService takes it as a
        /// System.Version.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{cidOrAlias}/applications/{appKey}/{version}")] // <base>/companies/{cidOrAlias}/applications/{appKey}/{version}
        [AllowedRoles("configuration.Access", "configuration.Reader")]
        [Summary("Gets the company application by cidOrAlias, appKey and version.")]
        [MinorVersion(1, "Added")]
        Task<CompanyApplicationContract> GetCompanyApplicationAsync(string cidOrAlias, string appKey, string version);
    }
}
