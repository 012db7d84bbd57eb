// Part of the stand-in for the product's servers: the authorization server's management API (001's domains,
// principals, providers, roles, sessions and authentication-provider principals contracts) over the in-memory directory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using MiroNor.Authorization.API.Common.AuthenticationProviderPrincipals;
using MiroNor.Authorization.API.Common.Domains;
using MiroNor.Authorization.API.Common.Principals;
using MiroNor.Authorization.API.Common.Providers;
using MiroNor.Authorization.API.Common.Roles;
using MiroNor.Authorization.API.Common.Sessions;
using MiroNor.Authorization.API.Runtime.Domains;
using MiroNor.Authorization.Common.Model;
using MiroNor.Common.Exceptions;

namespace MiroNor.Servers.Authorization
{
    /// <summary>The domain tree, through the project's DomainsServiceBase (which keeps it under Customers).</summary>
    public sealed class DomainsService : DomainsServiceBase, IDomainsServiceContract
    {
        private readonly UserDirectory _directory;

        public DomainsService(UserDirectory directory) => _directory = directory;

        Task<IEnumerable<DomainInfo>> IDomainsServiceContract.GetAsync() => GetAsync();
        Task<DomainInfo> IDomainsServiceContract.GetByIdAsync(Guid id) => GetByIdAsync(id);
        Task<DomainInfo> IDomainsServiceContract.AddAsync(DomainInfo domain) => AddAsync(domain);
        Task<DomainInfo> IDomainsServiceContract.UpdateAsync(Guid id, DomainInfo domain) => UpdateAsync(id, domain);
        Task IDomainsServiceContract.DeleteAsync(Guid id) => DeleteAsync(id);

        protected override Task<IEnumerable<DomainInfo>> GetDomainsAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<IEnumerable<DomainInfo>>(_directory.Locked(d => d.Domains.ToList()));

        protected override Task<DomainInfo> GetDomainAsync(Guid huid, CancellationToken cancellationToken = default) =>
            Task.FromResult(_directory.Locked(d => d.Domains.FirstOrDefault(x => x.Huid == huid)));

        protected override Task AddDomainAsync(DomainInfo domain, CancellationToken cancellationToken = default)
        {
            _directory.Locked(d => d.Domains.Add(domain));
            return Task.CompletedTask;
        }

        protected override Task<DomainInfo> UpdateDomainNameAsync(Guid huid, string name, CancellationToken cancellationToken = default) =>
            Task.FromResult(_directory.Locked(d =>
            {
                var domain = d.Domains.FirstOrDefault(x => x.Huid == huid) ?? throw new KeyNotFoundException("Unknown domain: " + huid);
                domain.Name = name;
                return domain;
            }));

        protected override Task DeleteDomainAsync(Guid id, CancellationToken cancellationToken = default)
        {
            _directory.Locked(d =>
            {
                if (d.Users.Any(u => u.Domain.Huid == id)) throw new WebApiException("The domain has principals.", HttpStatusCode.Conflict);
                if (d.Domains.RemoveAll(x => x.Huid == id) == 0) throw new KeyNotFoundException("Unknown domain: " + id);
            });
            return Task.CompletedTask;
        }
    }

    /// <summary>Principals, providers, roles, sessions and authentication-provider principals of the directory.</summary>
    public sealed class DirectoryServices :
        IPrincipalsServiceContract, IProvidersServiceContract, IRolesServiceContract, ISessionsServiceContract, IAuthenticationProviderPrincipalsServiceContract
    {
        private readonly UserDirectory _directory;

        public DirectoryServices(UserDirectory directory) => _directory = directory;

        private Task<T> Locked<T>(Func<UserDirectory, T> read) => Task.FromResult(_directory.Locked(read));

        private static T Found<T>(T item, Guid id) where T : class => item ?? throw new KeyNotFoundException("Not found: " + id);

        #region Principals

        Task<IEnumerable<PrincipalInfo>> IPrincipalsServiceContract.GetAsync() =>
            Locked(d => d.Users.Select(u => (PrincipalInfo)ToDetails(d, u)).ToList().AsEnumerable());

        Task<PrincipalDetails> IPrincipalsServiceContract.GetByIdAsync(Guid id) => Locked(d => ToDetails(d, Found(d.FindUser(id), id)));

        async Task<PrincipalInfo> IPrincipalsServiceContract.AddAsync(Principal principal)
        {
            var added = await _directory.AddAsync(new MiroNor.Authorization.Common.Principal(Guid.Empty, principal.Name, null, null, null, null));
            return _directory.Locked(d => ToDetails(d, d.FindUser(added.Id)));
        }

        Task IPrincipalsServiceContract.UpdateAsync(Guid id, PrincipalDetails principal) =>
            _directory.UpdateAsync(new MiroNor.Authorization.Common.Principal(id, principal.Name, null, null, principal.Roles, null));

        Task IPrincipalsServiceContract.DeleteAsync(Guid id) => _directory.DeleteAsync(id);

        private static PrincipalDetails ToDetails(UserDirectory d, UserDirectory.User user) => new PrincipalDetails
        {
            Id = user.Id, DomainId = user.Domain.Huid, Name = user.Name, Domain = user.Domain, Roles = user.Roles.ToList(),
            Providers = user.Password == null ? new List<ProviderDetails>() : d.Providers.Where(p => p.Type == UserDirectory.PasswordProviderType).ToList(),
        };

        #endregion

        #region Providers

        Task<IEnumerable<ProviderInfo>> IProvidersServiceContract.GetAsync() => Locked(d => d.Providers.OrderBy(p => p.Order).Cast<ProviderInfo>().ToList().AsEnumerable());

        Task<ProviderDetails> IProvidersServiceContract.GetByIdAsync(Guid id) => Locked(d => Found(d.Providers.FirstOrDefault(p => p.Id == id), id));

        Task<ProviderDetails> IProvidersServiceContract.GetPrimaryPrincipalSourceProvider() => Locked(d => d.Providers.First(p => p.IsPrimaryPrincipalSource));

        Task<ProviderInfo> IProvidersServiceContract.AddAsync(Provider provider) => Locked<ProviderInfo>(d =>
        {
            var added = new ProviderDetails { Id = Guid.NewGuid(), DomainId = d.Providers[0].DomainId, Name = provider.Name, Type = provider.Name, Order = d.Providers.Count + 1 };
            d.Providers.Add(added);
            return added;
        });

        Task IProvidersServiceContract.UpdateAsync(Guid id, ProviderDetails provider) => Locked(d =>
        {
            var existing = Found(d.Providers.FirstOrDefault(p => p.Id == id), id);
            existing.Name = provider.Name ?? existing.Name;
            existing.Configuration = provider.Configuration;
            return existing;
        });

        Task IProvidersServiceContract.DeleteAsync(Guid id) => Locked(d =>
        {
            var existing = Found(d.Providers.FirstOrDefault(p => p.Id == id), id);
            if (existing.IsPrimaryPrincipalSource) throw new WebApiException("The primary principal source cannot be deleted.", HttpStatusCode.Forbidden);
            return d.Providers.Remove(existing);
        });

        Task IProvidersServiceContract.MoveToAsync(Guid id, int orderNo) => Locked(d =>
        {
            var existing = Found(d.Providers.FirstOrDefault(p => p.Id == id), id);
            var ordered = d.Providers.OrderBy(p => p.Order).Where(p => p != existing).ToList();
            ordered.Insert(Math.Max(0, Math.Min(orderNo - 1, ordered.Count)), existing);
            for (var i = 0; i < ordered.Count; i++) ordered[i].Order = i + 1;
            return existing;
        });

        #endregion

        #region Roles

        Task<IEnumerable<RoleInfo>> IRolesServiceContract.GetAsync() => Locked(d => d.Roles.ToList().AsEnumerable());

        Task<RoleInfo> IRolesServiceContract.GetByIdAsync(Guid id) => Locked(d => Found(d.Roles.FirstOrDefault(r => r.Id == id), id));

        Task<RoleDetails> IRolesServiceContract.UpdateAsync(Guid id, RoleDetails roleInfo) => Locked(d =>
        {
            var role = Found(d.Roles.FirstOrDefault(r => r.Id == id), id);
            role.Usage = roleInfo.Usage;
            return RoleDetails.Create(role, d.Users.Where(u => u.Roles.Contains(role)).Select(u => LinkedPrincipal.Create(ToDetails(d, u))).ToList());
        });

        Task<RoleInfo> IRolesServiceContract.AddAsync(RoleInfo roleInfo) => Locked(d =>
        {
            if (d.Roles.Any(r => string.Equals(r.Name, roleInfo.Name, StringComparison.OrdinalIgnoreCase)))
                throw new WebApiException("The role exists already: " + roleInfo.Name, HttpStatusCode.Conflict);
            var role = d.AddRole(roleInfo.Name);
            role.Usage = roleInfo.Usage;
            return role;
        });

        Task IRolesServiceContract.DeleteAsync(Guid id) => Locked(d =>
        {
            var role = Found(d.Roles.FirstOrDefault(r => r.Id == id), id);
            if (d.Users.Any(u => u.Roles.Contains(role))) throw new WebApiException("The role is in use.", HttpStatusCode.Conflict);
            d.RemoveRole(role);
            return role;
        });

        #endregion

        #region Sessions

        Task<IEnumerable<SessionDetails>> ISessionsServiceContract.GetAsync() => Locked(d => d.Sessions.ToList().AsEnumerable());

        Task<SessionDetails> ISessionsServiceContract.GetSessionByIdAsync(Guid id) => Locked(d => Found(d.Sessions.FirstOrDefault(s => s.Id == id), id));

        Task<SessionDetails> ISessionsServiceContract.AddAsync(SessionDetails session) => Locked(d =>
        {
            session.Id = session.Id == Guid.Empty ? Guid.NewGuid() : session.Id;
            d.Sessions.Add(session);
            return session;
        });

        Task<SessionDetails> ISessionsServiceContract.UpdateAsync(Guid id, SessionDetails session) => Locked(d =>
        {
            var index = d.Sessions.FindIndex(s => s.Id == id);
            Found(index < 0 ? null : d.Sessions[index], id);
            session.Id = id;
            return d.Sessions[index] = session;
        });

        #endregion

        #region Authentication provider principals

        Task<IEnumerable<AuthenticationProviderPrincipalInfo>> IAuthenticationProviderPrincipalsServiceContract.GetAsync() =>
            Locked(d => d.Users.Where(u => u.Password != null).Select(u => ToProviderPrincipal(d, u)).ToList().AsEnumerable());

        Task<AuthenticationProviderPrincipalInfo> IAuthenticationProviderPrincipalsServiceContract.GetByProviderIdAndProviderData(Guid providerId, string providerData) =>
            Locked(d => d.Providers.Any(p => p.Id == providerId && p.Type == UserDirectory.PasswordProviderType) && d.FindUser(providerData)?.Password != null
                ? ToProviderPrincipal(d, d.FindUser(providerData))
                : throw new KeyNotFoundException($"No principal '{providerData}' of provider {providerId}."));

        private static AuthenticationProviderPrincipalInfo ToProviderPrincipal(UserDirectory d, UserDirectory.User user) => new AuthenticationProviderPrincipalInfo
        {
            Id = UserDirectory.NameGuid("password:" + user.Name), DomainId = user.Domain.Huid,
            Provider = d.Providers.First(p => p.Type == UserDirectory.PasswordProviderType), Principal = ToDetails(d, user),
            ProviderData = new XElement("username", user.Name),
        };

        #endregion
    }
}
