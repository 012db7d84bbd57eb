/*
 * A claims principal that also exposes its id, name, domains and roles as plain properties, built
 * either from explicit values or from an existing IPrincipal. Both constructors hand a
 * PrincipalIdentity to the base class and copy its values into these properties.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Principal;
using MiroNor.Common.Annotations;
using MiroNor.Common.Interfaces;

namespace MiroNor.Authorization.Common
{
    [Serializable]
    public class Principal : ClaimsPrincipal, IAuthenticationPrincipal
    {
        /// <summary>
        /// Fixed name and id used for the implicit system principal.
        /// </summary>
        public static readonly string SystemName = "##implicit-system";
        public static readonly Guid SystemId = new Guid("F1699ACA-5814-49E7-8B1A-126BF1B1DE52");

        public Principal(Guid id, string name, IDomain domain, IEnumerable<IDomain> domains, IEnumerable<IRole> roles, string authenticationType)
            : base(new PrincipalIdentity(id, name, domain, domains, roles, authenticationType))
        {
            Id = id;
            Name = name;
            Domain = domain;
            Domains = domains;
            Roles = roles;
        }

        public Principal([NotNull] IPrincipal principal, string authenticationType)
            : base(PrincipalIdentity.Create(principal, authenticationType))
        {
            // PrincipalIdentity.Create must return a PrincipalIdentity; any other identity type
            // makes this cast throw InvalidCastException.
            var identity = (PrincipalIdentity) Identity;

            Id = identity.Id;
            Name = identity.Name;
            Domain = identity.Domain;
            Domains = identity.Domains;
            Roles = identity.Roles;
        }

        public Guid Id { get; }

        public new string Name { get; protected set; }

        public IDomain Domain { get; }

        public IEnumerable<IDomain> Domains { get; }

        public IEnumerable<IRole> Roles { get; }
    }
}
