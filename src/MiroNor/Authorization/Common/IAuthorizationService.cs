/*
 * Sign-in and access-token contract: the methods report success as a bool, and the events notify
 * listeners of sign-in success or failure, sign-out and failed token renewal.
 */
using System;
using System.Threading.Tasks;

namespace MiroNor.Authorization.Common {
    public interface IAuthorizationService {
        event Action RenewAccessTokenFailed;
        event Action<string> SignInFailed;
        event Action SignInSucceeded;
        event Action SignOut;
        event Action SignedOut;
        Task<bool> SignInAsync(string username);
        Task<bool> RenewAccessTokenAsync(string invalidAccessToken = null);
        Task<bool> SignOutAsync();
        Task<bool> IsAuthenticated();
        Task<string> GetAccessTokenAsync();
        Task<bool> TryAuthorize();
    }
}
