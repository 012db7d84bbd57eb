/*
 * Reads and writes two custom claims on a ClaimsIdentity: a user reference and a security-context
 * id. Setters go through SetClaim, which replaces every existing claim of that type. Getters
 * accept a null identity and return null or Guid.Empty instead of throwing. GetUserOrPrincipalId
 * prefers the user reference and falls back to the standard name identifier claim.
 */
using System;
using System.Linq;
using System.Security.Principal;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Authorization
{
    public static class ClaimsIdentityExtensions
    {
        private const string UserRefClaimType =
            "http://schemas.identity.example/ws/2017/12/identity/claims/user.ref";

        private const string SecurityContextIdClaimType =
            "http://schemas.identity.example/ws/2017/08/identity/claims/security.context.id";

        /// <summary>
        /// Example: a user reference of "abc" fails Guid parsing, so the NameIdentifier claim is
        /// tried next; if that is missing or not a Guid either, Guid.Empty is returned.
        /// </summary>
        public static Guid GetUserOrPrincipalId(this System.Security.Claims.ClaimsIdentity @this)
        {
            var userId = GetUserRef(@this);
            if (!string.IsNullOrWhiteSpace(userId) && Guid.TryParse(userId, out var result))
            {
                return result;
            }

            userId = @this?.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            if (!string.IsNullOrWhiteSpace(userId) && Guid.TryParse(userId, out result))
            {
                return result;
            }

            return Guid.Empty;
        }

        public static void SetUserRef(this System.Security.Claims.ClaimsIdentity claims, string id)
        {
            SetClaim(claims, UserRefClaimType, id);
        }

        public static string GetUserRef(this System.Security.Claims.ClaimsIdentity claims)
        {
            return claims?.FindFirst(UserRefClaimType)?.Value;
        }

        public static void SetSecurityContextId(this System.Security.Claims.ClaimsIdentity claims, Guid id)
        {
            SetClaim(claims, SecurityContextIdClaimType, id.ToString());
        }

        public static Guid GetSecurityContextId(this System.Security.Claims.ClaimsIdentity claims)
        {
            // A missing claim gives a null string, which TryParse rejects, so the result is
            // Guid.Empty.
            return Guid.TryParse(claims?.FindFirst(SecurityContextIdClaimType)?.Value, out var id)
                ? id
                : Guid.Empty;
        }

        public static T WhenAuthenticated<T>(this T @this)
            where T : IIdentity
        {
            // Gives back the identity only when it is non-null and authenticated; otherwise
            // default, which is null for reference types.
            return @this?.IsAuthenticated == true ? @this : default;
        }

        public static void SetClaim(this System.Security.Claims.ClaimsIdentity claims,
            string claimType, params string[] claimValue)
        {
            // A null identity or blank claim type leaves everything unchanged.
            if (claims == null || string.IsNullOrWhiteSpace(claimType))
            {
                return;
            }

            // The matches are copied to a list first so that removing them does not alter the
            // sequence still being enumerated.
            claims.FindAll(claimType).ToList().ForEach(claims.RemoveClaim);
            // Each value becomes its own claim and null values become empty strings; passing no
            // values just clears the claim type.
            claims.AddClaims(claimValue.Select(value =>
                new System.Security.Claims.Claim(claimType, value ?? string.Empty)));
        }
    }
}
