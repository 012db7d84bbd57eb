/*
 * Result of issuing a token: access and refresh tokens, token type, ExpiresIn as an integer, user
 * name and reference, and issue and expiry times.
 */
using System;

namespace MiroNor.Authorization.Common.Model {
    public interface ITokenInfo {
        string AccessToken { get; }
        string TokenType { get; }
        int ExpiresIn { get; }
        string RefreshToken { get; }
        string UserName { get; }
        string UserRef { get; }
        DateTime Issued { get; }
        DateTime Expires { get; }
    }
}
