/*
 * Obsolete contract for a client that exposes access and refresh tokens, their validity and
 * timing, and the signed-in identity and principal, with async authenticate, renew and log-off
 * operations. It extends INotifyPropertyChanged so callers can watch these properties change, and
 * the Obsolete attribute names its replacements.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Authorization.Client
{
    [Obsolete("Use IAuthenticationInfo and IAuthorizationService from MiroNor.Authorization.Common")]
    public interface IAuthenticationClient : INotifyPropertyChanged
    {        
        string AccessToken { get; }        
        string RefreshToken { get; }       
        bool IsAccessTokenValid { get; }        
        DateTime AccessTokenExpiry { get; }        
        DateTime FirstLogin { get; }        
        DateTime LastRenewal { get; }        
        IIdentity? Identity { get; }
        IPrincipal? Principal { get; }

        Task Authenticate(CancellationToken cancellationToken = default);
        Task Renew(CancellationToken cancellationToken = default);
        Task Logoff(CancellationToken cancellationToken = default);
    }
}
