/*
 * Gives separate lifetimes, as TimeSpan values, for access tokens and refresh tokens.
 */
using System;

namespace MiroNor.Authorization.Common {
    public interface ITokenLifetimeConfiguration {
        TimeSpan AccessTokenLifetime { get; }

        TimeSpan RefreshTokenLifetime { get; }
    }
}
