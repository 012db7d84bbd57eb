/*
 * Represents a user as a claims identity whose Id, Name, default domain, domains and roles exist
 * both as typed properties and as claims. The public constructor writes the properties out as
 * claims. The private constructors read the properties back from an existing identity. Current
 * resolves the user from the static override, then an async-local override stack, then the thread
 * principal. The static constructor wraps the request-context factory so that HTTP contexts report
 * Current as their user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using MiroNor.Common.Annotations;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Net.Http.Dispatcher;

namespace MiroNor.Authorization.Common
{
	public sealed class PrincipalIdentity : ClaimsIdentity, IPrincipal, IWithAccessToken
	{
		private string _accessToken;

		public PrincipalIdentity(Guid id, string name, IDomain domain, IEnumerable<IDomain> domains, IEnumerable<IRole> roles, string authenticationType)
			: base(authenticationType)
		{
			Id = id;
			Name = name;
			Domain = domain;
			Domains = domains;
			Roles = roles;
			SetClaims();
		}

		private PrincipalIdentity(IIdentity identity)
			: base(identity)
		{
			SetProperties();
		}

		private PrincipalIdentity(ClaimsIdentity identity, string authenticationType)
			: base(identity, null, authenticationType, identity.NameClaimType, identity.RoleClaimType)
		{
			SetProperties();
		}

		private class Role : IRole, MiroNor.Common.Interfaces.IRole
		{
			public string Name { get; set; }
		}

		/// <summary>
		/// Runs before first use of this type and chains onto whichever factory is registered at
		/// that moment.
		/// </summary>
		static PrincipalIdentity()
		{
			HttpRequestContext.CurrentFactory = new WrappedHttpRequestContextFactory(HttpRequestContext.CurrentFactory)
				.GetRequestContext;
		}

		private static class PrincipalIdentityOverride
		{
			/// <summary>
			/// AsyncLocal keeps the stack per async flow: values flow into awaited continuations
			/// and child tasks, but changes made inside them do not flow back to the caller.
			/// </summary>
			private static readonly AsyncLocal<ContextWrapper> CurrentValue = new AsyncLocal<ContextWrapper>();

			[NotNull]
			public static IDisposable Set([NotNull] PrincipalIdentity toOverride)
			{
				var current = CurrentValue.Value;
				var newContext = new ContextWrapper(toOverride, current);
				CurrentValue.Value = newContext;
				return newContext;
			}

			[CanBeNull]
			public static PrincipalIdentity Get()
			{
				var currentValue = CurrentValue.Value;
				// Dispose only resets the value in the flow where the wrapper is current, so a
				// disposed wrapper still seen here is unwound now.
				if (currentValue?.IsDisposed == true)
				{
					currentValue = currentValue.RestorePrevious();
				}

				return currentValue?.Wrapped;
			}

			private class ContextWrapper : MarshalByRefObject, IDisposable
			{
				public bool IsDisposed { get; private set; }

				public PrincipalIdentity Wrapped { get; }

				public ContextWrapper Previous { get; }

				public ContextWrapper(PrincipalIdentity wrapped, ContextWrapper previous)
				{
					Wrapped = wrapped;
					Previous = previous;
				}

				public void Dispose()
				{
					IsDisposed = true;
					RestorePrevious();
				}

				public ContextWrapper RestorePrevious()
				{
					// Only the top of this flow's stack may unwind; otherwise nothing changes and
					// null is returned.
					if (CurrentValue.Value != this)
					{
						return null;
					}

					var previous = Previous;
					// Skips predecessors disposed out of order: with stack A then B, disposing A
					// first changes nothing, and disposing B then lands on whatever preceded A.
					while (previous != null && previous.IsDisposed)
					{
						previous = previous.Previous;
					}

					CurrentValue.Value = previous;
					return previous;
				}
			}
		}

		/// <summary>
		/// NOTE: This is not supposed to be used any more but is required to not break existing code.
		/// </summary>
		[Obsolete("Do not use this fixed approach anymore but instead use the 'async' aware Override method")]
		public static PrincipalIdentity CurrentOverride { get; set; }

		[CanBeNull]
		public static PrincipalIdentity Current
		{
			get
			{
				// Precedence is the static override, then the async-local override, then a
				// PrincipalIdentity already on the thread principal.
				if (CurrentOverride != null)
				{
					return CurrentOverride;
				}

				var contextOverride = PrincipalIdentityOverride.Get();
				if (contextOverride != null)
				{
					return contextOverride;
				}

				if (System.Threading.Thread.CurrentPrincipal?.Identity is PrincipalIdentity identity)
				{
					return identity;
				}

				try
				{
					// Any other claims identity with a non-blank name is converted on each call; a
					// missing or non-GUID name identifier makes SetProperties throw, which yields
					// null.
					if (System.Threading.Thread.CurrentPrincipal?.Identity is ClaimsIdentity claimsIdentity
						&& !string.IsNullOrWhiteSpace(claimsIdentity.Name))
					{
						return new PrincipalIdentity(claimsIdentity);
					}
				}
				catch
				{
					// Ignored.
				}

				return null;
			}
		}

		[NotNull]
		public static IDisposable Override(PrincipalIdentity value)
		{
			return PrincipalIdentityOverride.Set(value);
		}

		[NotNull]
		public static IDisposable EnsureCurrentThroughoutCallContext()
		{
			// Pins the identity resolved now onto the async-local stack, so deeper code sees it
			// even if the thread principal changes; dispose to pop it.
			return PrincipalIdentityOverride.Set(Current);
		}

		public new Guid Id { get; private set; }

		public string Name { get; private set; }

		public IDomain Domain { get; private set; }

		public IEnumerable<IDomain> Domains { get; private set; }

		public IEnumerable<IRole> Roles { get; private set; }

		string IWithAccessToken.AccessToken => _accessToken;

		public static PrincipalIdentity Create(ClaimsIdentity identity)
		{
			return Create(identity, null);
		}

		public static PrincipalIdentity Create(ClaimsIdentity identity, string authenticationType)
		{
			if (identity == null)
			{
				throw new ArgumentNullException(nameof(identity));
			}

			// Without a type the copy keeps the source's authentication type; otherwise the given
			// type replaces it, and the name and role claim types carry over.
			if (string.IsNullOrWhiteSpace(authenticationType))
			{
				return new PrincipalIdentity(identity);
			}

			return new PrincipalIdentity(identity, authenticationType);
		}

		public static PrincipalIdentity Create(IPrincipal principal, string authenticationType = null)
		{
			if (principal is ClaimsPrincipal claimsPrincipal)
			{
				return Create(claimsPrincipal.Identity as ClaimsIdentity, authenticationType);
			}

			if (principal is ClaimsIdentity claimsIdentity)
			{
				return Create(claimsIdentity, authenticationType);
			}

			// Principals that are not claims-based are rebuilt from their typed members, and the
			// constructor writes the claims.
			return new PrincipalIdentity(principal.Id, principal.Name, principal.Domain, principal.Domains, principal.Roles, authenticationType);
		}

		public PrincipalIdentity WithToken(string token)
		{
			_accessToken = token;
			return this;
		}

		public PrincipalIdentity WithRoles(string[] roles)
		{
			// Copy-on-write: the instance is cloned only at the first missing role, so if no roles
			// are new the same object is returned; roles {a} with input [a, b] clones once and
			// adds b.
			PrincipalIdentity copy = this;
			foreach (string role in roles)
			{
				// Add new roles based on the passed in roles.
				bool hasRole = copy.Roles?.Any(r => r.Name == role) == true;
				if (!hasRole)
				{
					if (ReferenceEquals(copy, this))
					{
						copy = new PrincipalIdentity(this);
					}

					copy.AddClaim(new Claim(DefaultRoleClaimType, role));
				}
			}

			if (ReferenceEquals(copy, this))
			{
				return this;
			}

			// Re-reads the properties from the copy's claims and carries the token over, because
			// the clone constructor does not copy it.
			copy.SetProperties();
			return copy.WithToken(_accessToken);
		}

		private static IDomain Parse(Claim claim)
		{
			if (claim?.Value == null)
			{
				throw new ArgumentNullException(nameof(claim), "Claim or claim value is null.");
			}

			// Values have the form "huid:name" and are split at the first colon, so "g:Sales:EU"
			// gives name "Sales:EU"; with no colon, the whole text is both the GUID and the name.
			int pos = claim.Value.IndexOf(":", StringComparison.Ordinal);
			if (pos == -1)
			{
				return new Domain
				{
					Huid = Guid.Parse(claim.Value),
					Name = claim.Value
				};
			}
			return new Domain
			{
				Huid = Guid.Parse(claim.Value.Substring(0, pos)),
				Name = claim.Value.Substring(pos + 1)
			};
		}

		private void SetClaims()
		{
			// Removes the existing name, identifier, role and domain claims first, so rebuilding
			// never duplicates them; Any stops at the first claim that cannot be removed.
			if (FindAll(claim => claim.Type == DefaultNameClaimType
					|| claim.Type == ClaimTypes.NameIdentifier
					|| claim.Type == DefaultRoleClaimType
					|| claim.Type == "http://schemas.mironor.nl/ws/2016/05/identity/claims/default.domain"
					|| claim.Type == "http://schemas.mironor.nl/ws/2016/05/identity/claims/domain").Any(claim => !TryRemoveClaim(claim)))
			{
				throw new InvalidOperationException("Cannot remove existing principal claims.");
			}

			AddClaim(new Claim(ClaimTypes.NameIdentifier, Id.ToString()));
			AddClaim(new Claim(DefaultNameClaimType, Name));
			if (Domain != null)
			{
				AddClaim(new Claim("http://schemas.mironor.nl/ws/2016/05/identity/claims/default.domain", $"{Domain?.Huid}:{Domain?.Name}"));
			}

			if (Domains != null)
			{
				AddClaims(Domains.Select(d => new Claim("http://schemas.mironor.nl/ws/2016/05/identity/claims/domain", $"{d.Huid}:{d.Name}")));
			}

			if (Roles != null)
			{
				AddClaims(Roles.Select(r => new Claim(DefaultRoleClaimType, r.Name)));
			}
		}

		private void SetProperties()
		{
			try
			{
				// Id and Name claims are required, and failures are rethrown as
				// InvalidOperationException; a missing default domain just leaves Domain null.
				Id = Guid.Parse(FindFirst(ClaimTypes.NameIdentifier).Value);
				Name = FindFirst(DefaultNameClaimType).Value;
				Claim domain =
					FindFirst(c => c.Type == "http://schemas.mironor.nl/ws/2016/05/identity/claims/default.domain");
				if (domain != null)
				{
					Domain = Parse(domain);
				}
				// Select is lazy, so a bad domain claim throws when Domains is enumerated, outside
				// this try.
				Domains =
					FindAll(c => c.Type == "http://schemas.mironor.nl/ws/2016/05/identity/claims/domain").Select(
						Parse);
				Roles = FindAll(c => c.Type == RoleClaimType).Select(claim => new Role { Name = claim.Value });
			}
			catch (Exception exception)
			{
				throw new InvalidOperationException("Cannot create PrincipalIdentity.", exception);
			}
		}
	}
}
