/*
 * Declares the token web contract under the "token" route hint. Unlike the other contracts here,
 * it has no interface-level SecuredBy, so issuing carries no security or role tag, while both
 * status operations are tagged SecuredBy individually.
 */
using MiroNor.Authorization.Common;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using MiroNor.Common.Net;

namespace MiroNor.Authorization.API.Common.Token
{
	/// <summary>
	/// IssueAsync and GetClaimsAsync take the raw request body as a Stream, with a bare body style
	/// and XML responses. The "status" template serves GET for the current token. From version 1.1
	/// it also serves POST for a supplied token, which is tagged auth.SystemAdministrator.
	/// </summary>
	[RouteHint("token")]
	[ServiceContract(Name = "TokenService")]
	[Version(1, 0)]
	[Version(1, 1)]
	[Summary("The token service.")]
	public interface ITokenServiceContract
	{
		/// <summary>
		/// Issue a new access token.
		/// </summary>
		[Summary("Issue a new access token.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "", BodyStyle = global::System.ServiceModel.Web.WebMessageBodyStyle.Bare, ResponseFormat = global::System.ServiceModel.Web.WebMessageFormat.Xml)]
		Task<TokenResponse> IssueAsync(Stream body);

		/// <summary>
		/// Gets the info for current access token.
		/// </summary>
		[SecuredBy()]
		[Summary("Gets the info for current access token.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "GET", UriTemplate = "status")]
		Task<IEnumerable<Claim>> GetInfoAsync();

		/// <summary>
		/// Decipher the supplied access token.
		/// </summary>
		[SecuredBy()]
		[AllowedRoles("auth.SystemAdministrator")]
		[Summary("Decipher the supplied access token.")]
		[MinorVersion(1, "Added")]
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "status", BodyStyle = global::System.ServiceModel.Web.WebMessageBodyStyle.Bare, ResponseFormat = global::System.ServiceModel.Web.WebMessageFormat.Xml)]
		Task<IEnumerable<Claim>> GetClaimsAsync(Stream body);
	}
}
