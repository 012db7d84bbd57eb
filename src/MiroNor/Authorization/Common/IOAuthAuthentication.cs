/*
 * Authenticates within a domain id, using external information passed as a JSON object;
 * Configuration may be null, so callers must handle that case.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MiroNor.Common.Annotations;

namespace MiroNor.Authorization.Common {
    public interface IOAuthAuthentication {
        [CanBeNull]
        OAuthConfiguration Configuration { get; }

        Task<IAuthenticationPrincipal> AuthenticateAsync(Guid domainId, JObject externalInfo);
    }
}
