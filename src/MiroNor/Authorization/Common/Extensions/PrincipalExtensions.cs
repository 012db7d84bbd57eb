/*
 * Resolves an IPrincipal to a PrincipalIdentity, returning its identity directly when it already
 * is one, otherwise building one from a ClaimsIdentity.
 */
using System;
using System.Security.Claims;
using System.Security.Principal;

namespace MiroNor.Authorization.Common.Extensions
{
    public static class PrincipalExtensions
    {
        public static PrincipalIdentity GetUserIdentity(this System.Security.Principal.IPrincipal principal)
        {
            var identity = principal?.Identity as PrincipalIdentity;
            if (identity != null)
                return identity;

            var claimsIdentity = principal?.Identity as ClaimsIdentity;
            if (claimsIdentity == null)
                return null;


            // Any exception thrown by Create is turned into a null result, as are a null principal
            // and a non-claims identity above.
            try
            {
                return PrincipalIdentity.Create(claimsIdentity);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
