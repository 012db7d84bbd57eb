/*
 * Marks an object that may carry an access token, which can be null.
 */
using MiroNor.Common.Annotations;

namespace MiroNor.Authorization.Common {
    public interface IWithAccessToken {
        [CanBeNull]
        string AccessToken { get; }
    }
}
