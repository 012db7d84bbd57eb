using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.Common;
using MiroNor.Common.Net;

namespace MiroNor.Authorization.API.Common.Providers
{
    /// <summary>
    /// Interface for service class
    /// </summary>
    public interface IProvidersService
    {
        /// <summary>
        /// Returns a collection of providers.
        /// </summary>
        /// <param name="optionalArguments">Optional arguments, if any</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IEnumerable<ProviderInfo>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns specified provider.
        /// </summary>
        /// <param name="id">Provider id to fetch</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<ProviderDetails> GetByIdAsync(Guid id, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns the primary principal source (authentication provider) for the active domain.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<ProviderDetails> GetPrimaryPrincipalSourceProviderAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Add a provider.
        /// </summary>
        /// <param name="provider">Provider to add</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>Added provider</returns>
        Task<ProviderInfo> AddAsync(Provider provider, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Update a provider.
        /// </summary>
        /// <param name="id">Id of provider to update</param>
        /// <param name="provider">Details to update</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        Task UpdateAsync(Guid id, ProviderDetails provider, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Delete a provider.
        /// </summary>
        /// <param name="id">Id of provider to delete.</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        Task DeleteAsync(Guid id, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Move provider to specified order number
        /// </summary>
        /// <param name="id">Id of provider to move</param>
        /// <param name="orderNo">Order number of provider to move</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        Task MoveToAsync(Guid id, int orderNo, CancellationToken cancellationToken = default(CancellationToken));
    }
}
