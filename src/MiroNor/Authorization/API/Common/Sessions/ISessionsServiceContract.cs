/*
 * Declares the web contract for sessions under the "sessions" route hint, with only version 1.0
 * declared and every operation tagged MinorVersion(0). Both GET operations are tagged auth.Reader,
 * and the POST add and PUT update are tagged auth.SystemAdministrator. Add and update both take
 * and return SessionDetails.
 */
using MiroNor.Authorization.Common;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using MiroNor.Common.Net;
using OptionalArguments = MiroNor.Common.Net.OptionalArguments;

namespace MiroNor.Authorization.API.Common.Sessions
{
	/// <summary>
	/// The list and the by-id lookup both carry the Paging, Filtering and Sorting OptArgs tags.
	/// GetSessionByIdAsync and UpdateAsync bind the {id} template segment to their id parameter by
	/// name, and UpdateAsync reads the session itself from the request body.
	/// </summary>
	[RouteHint("sessions")]
	[ServiceContract(Name = "SessionsService")]
	[Version(1, 0)]
	[Summary("Service for managing sessions.")]
	[SecuredBy()]
	public interface ISessionsServiceContract
	{
		/// <summary>
		/// Returns a collection of sessions.
		/// </summary>
		[Summary("Returns a collection of sessions.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "GET", UriTemplate = "")]
		[AllowedRoles("auth.Reader")]
		[OptArgs(typeof(OptionalArguments.Paging))]
		[OptArgs(typeof(OptionalArguments.Filtering))]
		[OptArgs(typeof(OptionalArguments.Sorting))]
		Task<IEnumerable<SessionDetails>> GetAsync();

		/// <summary>
		/// Returns a session with given id.
		/// </summary>
		[Summary("Returns a session with given id.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "GET", UriTemplate = "{id}")]
		[AllowedRoles("auth.Reader")]
		[OptArgs(typeof(OptionalArguments.Paging))]
		[OptArgs(typeof(OptionalArguments.Filtering))]
		[OptArgs(typeof(OptionalArguments.Sorting))]
		Task<SessionDetails> GetSessionByIdAsync(Guid id);

		/// <summary>
		/// Add a new session.
		/// </summary>
		[Summary("Add a new session.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "")]
		[AllowedRoles("auth.SystemAdministrator")]
		Task<SessionDetails> AddAsync(SessionDetails session);

		/// <summary>
		/// Update a session.
		/// </summary>
		[Summary("Update a session.")]
		[MinorVersion(0, "Added")]
		[OperationContract]
		[WebInvoke(Method = "PUT", UriTemplate = "{id}")]
		[AllowedRoles("auth.SystemAdministrator")]
		Task<SessionDetails> UpdateAsync(Guid id, SessionDetails session);
	}
}
