/*
 * Declares the session operations as async methods: list with optional arguments, lookup by id,
 * add, and update.
 */
using MiroNor.Common.Net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Authorization.API.Common.Sessions
{
	public interface ISessionsService
	{
		/// <summary>
		/// OptionalArguments defaults to null and carries the paging, filtering and sorting that
		/// the contract declares through OptArgs tags.
		/// </summary>
		Task<IEnumerable<SessionDetails>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default);

		Task<SessionDetails> GetSessionByIdAsync(Guid id);

		Task<SessionDetails> AddAsync(SessionDetails session, CancellationToken cancellationToken = default);

		Task<SessionDetails> UpdateAsync(Guid id, SessionDetails session, CancellationToken cancellationToken = default);
	}
}
