/*
 * Builds bearer token responses from a claims identity and edits identity claims.
 * GetTokenInfoAsync stamps one issue time on an access ticket and a refresh ticket, each holding
 * its own clone of the identity. The token protector seals both tickets, and the results are
 * packed into a token info object. MergeClaims copies missing claims into a target identity.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.Common.Model;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Authorization;
using MiroNor.Common.Extensions;
using MiroNor.Common.Timing;

namespace MiroNor.Authorization.Common.Extensions
{
	public static class ClaimsIdentityExtensions
	{
		public static Task<ITokenInfo> GetTokenInfoAsync([NotNull] this ClaimsIdentity identity, [NotNull] ITokenProtector tokenProtector, [NotNull] ITokenLifetimeConfiguration config, [CanBeNull] IClock clock = null, CancellationToken cancellation = default(CancellationToken))
		{
			// Argument checks run inside the task, so null arguments surface as a faulted task
			// rather than a synchronous exception.
			return Task.Run<ITokenInfo>(async () =>
			{
				clock = clock ?? Clock.Default;
				identity = identity ?? throw new ArgumentNullException(nameof(identity));
				tokenProtector = tokenProtector ?? throw new ArgumentNullException(nameof(tokenProtector));
				config = config ?? throw new ArgumentNullException(nameof(config));

				// One timestamp serves both tickets, so with a 3600-second access lifetime Expires
				// is exactly now plus one hour and Issued matches the refresh ticket.
				DateTime now = clock.UtcNow;

				TokenTicket accessTokenTicket = new TokenTicket
				{
					Identity = identity.Clone(),
					Issued = now,
					Expires = now.Add(config.AccessTokenLifetime)
				};
				string accessToken = await tokenProtector.ProtectAccessTokenAsync(accessTokenTicket, cancellation);

				TokenTicket refreshTokenTicket = new TokenTicket
				{
					Identity = identity.Clone(),
					Issued = now,
					Expires = now.Add(config.RefreshTokenLifetime)
				};
				string refreshToken = await tokenProtector.ProtectRefreshTokenAsync(refreshTokenTicket, cancellation);

				// ExpiresIn truncates the access lifetime to whole seconds, so 90.7 seconds
				// reports 90; UserName and UserRef come from the original identity.
				TokenInfo tokenInfo = new TokenInfo
				{
					AccessToken = accessToken,
					TokenType = "Bearer",
					ExpiresIn = (int)config.AccessTokenLifetime.TotalSeconds,
					Issued = accessTokenTicket.Issued,
					Expires = accessTokenTicket.Expires,
					RefreshToken = refreshToken,
					UserName = identity.Name,
					UserRef = identity.GetUserRef()
				};
				return tokenInfo;
			});
		}

		public static void SetOAuthAuthenticationMethod(this ClaimsIdentity claims, string value)
		{
			claims.SetAuthenticationMethod("oauth:" + value);
		}

		public static void SetUsernamePasswordAuthenticationMethod(this ClaimsIdentity claims)
		{
			claims.SetAuthenticationMethod("password");
		}

		public static void SetExternalAuthenticationMethod(this ClaimsIdentity claims)
		{
			claims.SetAuthenticationMethod("external");
		}

		private static void SetAuthenticationMethod(this ClaimsIdentity claims, string value)
		{
			// Every public setter ends up here with the "urn:" prefix, e.g. "password" becomes
			// "urn:password" and OAuth value x becomes "urn:oauth:x".
			claims.SetClaim(ClaimTypes.AuthenticationMethod, new[] { "urn:" + value });
		}

		public static ClaimsIdentity MergeClaims(this ClaimsIdentity identity,
			ClaimsIdentity claimsSource)
		{
			if (identity == null)
			{
				throw new ArgumentNullException(nameof(identity));
			}
			if (claimsSource == null)
			{
				throw new ArgumentNullException(nameof(claimsSource));
			}

			// A claim counts as present only when both type and value match, so a source claim
			// with the same type but another value is added alongside.
			claimsSource.Claims.Where(c => !identity.Claims.Any(sc => sc.Type == c.Type && sc.Value == c.Value))
				.ForEach(identity.AddClaim);
			return identity;
		}

		public static IAuthenticationPrincipal MergeClaims(this IAuthenticationPrincipal principal,
			IAuthenticationPrincipal claimsSourcePrincipal)
		{
			// A principal that is not a ClaimsPrincipal with a ClaimsIdentity yields null here,
			// which the overload above rejects with ArgumentNullException.
			MergeClaims((principal as ClaimsPrincipal)?.Identity as ClaimsIdentity, (claimsSourcePrincipal as ClaimsPrincipal)?.Identity as ClaimsIdentity);
			return principal;
		}

		public static T WhenAuthenticated<T>(this T @this)
			where T : System.Security.Principal.IIdentity
		{
			// Null or unauthenticated input gives the type's default, which is null for reference
			// types.
			return @this?.IsAuthenticated == true ? @this : default(T);
		}

		private sealed class TokenTicket : ITokenTicket
		{
			public ClaimsIdentity Identity { get; set; }

			public DateTime Issued { get; set; }

			public DateTime Expires { get; set; }
		}

		private class TokenInfo : ITokenInfo
		{
			public string AccessToken { get; set; }

			public string TokenType { get; set; }

			public int ExpiresIn { get; set; }

			public string RefreshToken { get; set; }

			public string UserName { get; set; }

			public string UserRef { get; set; }

			public DateTime Issued { get; set; }

			public DateTime Expires { get; set; }
		}
	}
}
