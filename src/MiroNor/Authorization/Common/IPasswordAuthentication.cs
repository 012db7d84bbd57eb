/*
 * Authenticates from a username, password and domain string, and exposes the Hashing.Algorithms
 * value used for passwords.
 */
using System.Threading.Tasks;
using MiroNor.Common;

namespace MiroNor.Authorization.Common {
    public interface IPasswordAuthentication {
        Hashing.Algorithms PasswordHashingAlgorithm { get; }

        Task<IAuthenticationPrincipal> AuthenticateAsync(string username, string password, string domain);
    }
}
