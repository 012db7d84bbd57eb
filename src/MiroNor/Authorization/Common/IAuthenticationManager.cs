/*
 * Contract for an object that authenticates through providers chosen by string or type argument,
 * looks up principals by id or name, finds providers, and syncs principals; it extends
 * IDisposable, so its holder must dispose it.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common;

namespace MiroNor.Authorization.Common {
    public interface IAuthenticationManager: IDisposable {
        Task<IAuthenticationPrincipal> AuthenticateAsync(string provider, params object[] arguments);

        Task<IAuthenticationPrincipal> AuthenticateAsync<TProvider>(params object[] arguments);

        Task<IPrincipal> FindPrincipalAsync(Guid id);

        Task<IPrincipal> FindPrincipalAsync(string name);

        Task<IAuthenticationProvider> FindProviderAsync(string type);

        Task<IAuthenticationProvider> FindProviderAsync<TProvider>();

        Task<IAuthenticationProvider> GetPrimaryPrincipalSourceProviderAsync();

        Task SyncPrincipalsAsync();

        /// <summary>
        /// securityContextId is nullable, so a principal can be created without a security context.
        /// </summary>
        Task<IAuthenticationPrincipal> CreatePrincipalAsync(string providerType, IPrincipal principal, Guid? securityContextId);
    }
}
