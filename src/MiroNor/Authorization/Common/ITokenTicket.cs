/*
 * Data behind a token: a claims identity and its issue and expiry times.
 */
using System;
using System.Security.Claims;

namespace MiroNor.Authorization.Common {
    public interface ITokenTicket {
        ClaimsIdentity Identity { get; }

        DateTime Issued { get; }

        DateTime Expires { get; }
    }
}
