/*
 * Contract for one authentication provider: it exposes its name, type, primary flag and
 * configuration string, and it authenticates, creates principals and syncs on request.
 */
using System.Threading.Tasks;

namespace MiroNor.Authorization.Common {
    public interface IAuthenticationProvider {
        string Name { get; }

        string ProviderType { get; }

        bool IsPrimary { get; }

        string Configuration { get; }

        Task<IAuthenticationPrincipal> AuthenticateAsync(params object[] arguments);

        Task<IAuthenticationPrincipal> CreatePrincipalAsync(IPrincipal principal);

        Task SyncAsync();
    }
}
