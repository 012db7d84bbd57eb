/*
 * Declares the role operations as plain async methods, each taking an optional CancellationToken.
 */
using MiroNor.Common.Net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Authorization.API.Common.Roles
{
	public interface IRolesService
	{
		/// <summary>
		/// The web contract's GetAsync has no parameters, but here paging, filtering and sorting
		/// arrive as an OptionalArguments value that defaults to null.
		/// </summary>
		Task<IEnumerable<RoleInfo>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default);
		Task<RoleInfo> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
		Task<RoleDetails> UpdateAsync(Guid id, RoleDetails roleInfo, CancellationToken cancellationToken = default);
		Task<RoleInfo> AddAsync(RoleInfo role, CancellationToken cancellationToken = default);
		Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
	}
}
