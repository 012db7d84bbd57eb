/*
 * Read-only view of settings that adds sign-in state to the app and policy settings it inherits:
 * tokens, user reference, sign-in and sign-out addresses, sign-in and token timestamps, username,
 * domains address and the generic and customer terms texts.
 */
using System;
using MiroNor.Common.Application.Policies;
using MiroNor.Common.Configuration;
using MiroNor.Common.Text;

namespace MiroNor.Authorization.Portable
{
    public interface ISettings : IAppSettings, IPoliciesSettings
    {
        string AccessToken { get; }
        string RefreshToken { get; }
        string UserRef { get; }
        string SignInUri { get; }
        string SignOutUri { get; }
        string SignInDomain { get; }

        DateTime SignedInAt { get; }
        DateTime TokenIssuedAt { get; }
        DateTime TokenExpiresAt { get; }

        string Username { get; }
        
        string WebAuthenticationSignInUri { get; }

        /// <summary>
        /// Typed as MultiLingualText, the same type SettingsManagerExtensions stores as XML.
        /// </summary>
        MultiLingualText GenericTermsAndConditions { get; }
        MultiLingualText CustomerTermsAndConditions { get; }
        
        string DomainsUri { get; }
    }
}
