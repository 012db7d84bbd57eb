/*
 * Declares the web contract for role management under the "roles" route hint. The list and the
 * lookup by id are tagged auth.Reader, while update, add and delete are tagged
 * auth.SystemAdministrator. Each operation maps a WebInvoke verb and template onto a
 * task-returning method. Paging, filtering and sorting for the list are declared through OptArgs
 * tags rather than as parameters.
 */
using MiroNor.Authorization.Common;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using MiroNor.Common.Net;
using OptionalArguments = MiroNor.Common.Net.OptionalArguments;

namespace MiroNor.Authorization.API.Common.Roles
{
	/// <summary>
	/// UpdateAsync is the only operation tagged MinorVersion(1), so it belongs to version 1.1. It
	/// takes a RoleDetails body and returns RoleDetails, while add and lookup work with RoleInfo.
	/// </summary>
	[RouteHint("roles")]
	[ServiceContract(Name = "RolesService")]
	[Version(1, 0)]
	[Version(1, 1)]
	[Summary("Service for managing roles.")]
	[SecuredBy()]
	public interface IRolesServiceContract
	{
		/// <summary>
		/// Returns a collection of principals.
		/// </summary>
		[Summary("Returns a collection of principals.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "GET", UriTemplate = "")]
		[AllowedRoles("auth.Reader")]
		[OptArgs(typeof(OptionalArguments.Paging))]
		[OptArgs(typeof(OptionalArguments.Filtering))]
		[OptArgs(typeof(OptionalArguments.Sorting))]
		Task<IEnumerable<RoleInfo>> GetAsync();

		/// <summary>
		/// Returns a role based on id.
		/// </summary>
		[Summary("Returns a role based on id.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "GET", UriTemplate = "{id}")]
		[AllowedRoles("auth.Reader")]
		Task<RoleInfo> GetByIdAsync(Guid id);

		/// <summary>
		/// Update a role.
		/// </summary>
		[Summary("Update a role.")]
		[MinorVersion(1, "Added")]
		[OperationContract]
		[WebInvoke(Method = "PUT", UriTemplate = "{id}")]
		[AllowedRoles("auth.SystemAdministrator")]
		Task<RoleDetails> UpdateAsync(Guid id, RoleDetails roleInfo);

		/// <summary>
		/// Add a new role.
		/// </summary>
		[Summary("Add a new role.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "")]
		[AllowedRoles("auth.SystemAdministrator")]
		Task<RoleInfo> AddAsync(RoleInfo roleInfo);

		/// <summary>
		/// Delete a role.
		/// </summary>
		[Summary("Delete a role.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "DELETE", UriTemplate = "{id}")]
		[AllowedRoles("auth.SystemAdministrator")]
		Task DeleteAsync(Guid id);
	}
}
