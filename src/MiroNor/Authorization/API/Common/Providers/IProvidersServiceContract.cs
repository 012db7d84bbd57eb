/*
 * Declares the HTTP surface of the provider-management service as a WCF contract: each operation
 * pairs an OperationContract with a WebInvoke verb and a template relative to the "providers"
 * route hint, plus custom tags for version, summary and allowed roles. The reads (list, by id,
 * primary) are tagged auth.Reader, and every change (add, update, delete, reorder) is tagged
 * auth.SystemAdministrator. The contract methods have no paging or cancellation parameters;
 * paging, filtering and sorting for the list are declared through OptArgs attributes instead.
 */
using MiroNor.Authorization.Common;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using MiroNor.Common.Net;
using OptionalArguments = MiroNor.Common.Net.OptionalArguments;

namespace MiroNor.Authorization.API.Common.Providers
{
	/// <summary>
	/// Two versions are declared. Operations tagged MinorVersion(1) belong to 1.1: the primary
	/// lookup, plus the Order and DefaultRoles fields on list and add; the rest date from 1.0. In
	/// the templates, {id} and {orderNo} match the method parameter names by name. "primary" is a
	/// fixed segment at the same depth as {id}. MoveToAsync uses POST on {id}/position/{orderNo},
	/// so the new position travels in the path rather than in the body.
	/// </summary>
	[RouteHint("providers")]
	[ServiceContract(Name = "ProvidersService")]
	[Version(1, 0)]
	[Version(1, 1)]
	[Summary("Service for managing providers.")]
	[SecuredBy]
	public interface IProvidersServiceContract
	{
		/// <summary>
		/// Returns a collection of principals.
		/// </summary>
		[Summary("Returns a collection of principals.")]
		[MinorVersion(0, "Added")]
		[MinorVersion(1, "Added Order and DefaultRoles properties")]
		[OperationContract]
		[WebInvoke(Method = "GET", UriTemplate = "")]
		[AllowedRoles("auth.Reader")]
		[OptArgs(typeof(OptionalArguments.Paging))]
		[OptArgs(typeof(OptionalArguments.Filtering))]
		[OptArgs(typeof(OptionalArguments.Sorting))]
		Task<IEnumerable<ProviderInfo>> GetAsync();

		/// <summary>
		/// Returns a principal based on id.
		/// </summary>
		[Summary("Returns a principal based on id.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "GET", UriTemplate = "{id}")]
		[AllowedRoles("auth.Reader")]
		Task<ProviderDetails> GetByIdAsync(Guid id);

		/// <summary>
		/// Returns provider witch is primary principal source
		/// </summary>
		[Summary("Returns provider witch is primary principal source")]
		[MinorVersion(1, "Added")]
		[OperationContract]
		[WebInvoke(Method = "GET", UriTemplate = "primary")]
		[AllowedRoles("auth.Reader")]
		Task<ProviderDetails> GetPrimaryPrincipalSourceProvider();

		/// <summary>
		/// Add a new provider.
		/// </summary>
		[Summary("Add a new provider.")]
		[MinorVersion(0, "Added")]
		[MinorVersion(1, "Added Order and DefaultRoles properties")]
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "")]
		[AllowedRoles("auth.SystemAdministrator")]
		Task<ProviderInfo> AddAsync(Provider provider);

		/// <summary>
		/// Update a provider.
		/// </summary>
		[Summary("Update a provider.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "PUT", UriTemplate = "{id}")]
		[AllowedRoles("auth.SystemAdministrator")]
		Task UpdateAsync(Guid id, ProviderDetails provider);

		/// <summary>
		/// Delete a provider.
		/// </summary>
		[Summary("Delete a provider.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "DELETE", UriTemplate = "{id}")]
		[AllowedRoles("auth.SystemAdministrator")]
		Task DeleteAsync(Guid id);

		/// <summary>
		/// Set order number of an authentication Provider.
		/// </summary>
		[Summary("Set order number of an authentication Provider.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "{id}/position/{orderNo}")]
		[AllowedRoles("auth.SystemAdministrator")]
		Task MoveToAsync(Guid id, int orderNo);
	}
}
