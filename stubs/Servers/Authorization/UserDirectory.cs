// Part of the stand-in for the product's servers: the authorization server's directory (domains, roles, principals,
// the password provider and the sessions), loaded from users.json and kept in memory; the project's own
// AuthenticationManager authenticates against it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.Domains;
using MiroNor.Authorization.API.Common.Providers;
using MiroNor.Authorization.API.Common.Roles;
using MiroNor.Authorization.API.Common.Sessions;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Common.Model;
using MiroNor.Common;
using MiroNor.Common.Utils;
using Newtonsoft.Json.Linq;

namespace MiroNor.Servers.Authorization
{
    /// <summary>The domains, roles, principals, providers and sessions of the authorization server.</summary>
    public sealed class UserDirectory : IPrincipalStore
    {
        public const string Module = "auth";
        public const string PasswordProviderType = "password";

        private readonly object _lock = new object();
        private readonly List<DomainInfo> _domains = new List<DomainInfo>();
        private readonly Dictionary<string, RoleInfo> _roles = new Dictionary<string, RoleInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly List<User> _users = new List<User>();
        private readonly List<ProviderDetails> _providers = new List<ProviderDetails>();
        private readonly List<SessionDetails> _sessions = new List<SessionDetails>();

        public UserDirectory(string usersFile)
        {
            var file = JObject.Parse(File.ReadAllText(usersFile));
            PasswordHashing = Enum.Parse<Hashing.Algorithms>((string)file["passwordHashing"] ?? "MD5", true);
            foreach (var role in (IEnumerable<BaseRole>)BaseRoles.All)
                AddRole(role);
            _domains.Add(new DomainInfo { Id = Huid.Customers, DomainId = Huid.Customers, Huid = Huid.Customers, ParentId = Huid.Root, Name = "Customers" });
            foreach (var name in file["domains"].Values<string>())
            {
                Guid huid = new Huid(Huid.Customers, 8, (uint)_domains.Count);
                _domains.Add(new DomainInfo { Id = huid, DomainId = huid, Huid = huid, ParentId = Huid.Customers, Name = name });
            }
            foreach (var user in file["users"])
            {
                var name = (string)user["name"] + "@" + (string)user["domain"];
                var roles = user["roles"].Values<string>().Select(r => r.Contains('.') ? r : Module + "." + r);
                _users.Add(new User(NameGuid(name), name, FindDomain((string)user["domain"]), (string)user["password"], ExpandRoles(roles)));
            }
            _providers.Add(new ProviderDetails { Id = NameGuid("provider:password"), DomainId = Huid.Root, Name = "Password", Type = PasswordProviderType, Order = 1, IsPrimaryPrincipalSource = true });
        }

        /// <summary>How the password grant's password arrives (as OAuthCredential hashes it).</summary>
        public Hashing.Algorithms PasswordHashing { get; }

        /// <summary>Reads or changes the directory under its lock.</summary>
        public T Locked<T>(Func<UserDirectory, T> read)
        {
            lock (_lock) return read(this);
        }

        /// <summary>Changes the directory under its lock.</summary>
        public void Locked(Action<UserDirectory> write)
        {
            lock (_lock) write(this);
        }

        // The collections below are used under Locked only.
        public List<DomainInfo> Domains => _domains;
        internal List<User> Users => _users;
        public IEnumerable<RoleInfo> Roles => _roles.Values.Distinct();
        public List<ProviderDetails> Providers => _providers;
        public List<SessionDetails> Sessions => _sessions;

        internal DomainInfo FindDomain(string name) =>
            _domains.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase) || d.Huid.ToString() == name);

        internal User FindUser(string name) =>
            _users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));

        internal User FindUser(Guid id) => _users.FirstOrDefault(u => u.Id == id);

        /// <summary>The roles named and the ones they imply.</summary>
        internal List<RoleInfo> ExpandRoles(IEnumerable<string> names)
        {
            var result = new List<RoleInfo>();
            void Add(RoleInfo role)
            {
                if (result.Any(r => r.Id == role.Id)) return;
                result.Add(role);
                foreach (var implicitRole in role.ImplicitRoles) Add(implicitRole);
            }
            foreach (var name in names)
                Add(_roles.TryGetValue(name, out var role) ? role : AddRole(name));
            return result;
        }

        internal RoleInfo AddRole(string name)
        {
            var role = new RoleInfo { Id = NameGuid("role:" + name), DomainId = Huid.Root, Name = name };
            _roles[name] = role;
            _roles[role.Id.ToString()] = role;
            return role;
        }

        internal void RemoveRole(RoleInfo role)
        {
            _roles.Remove(role.Name);
            _roles.Remove(role.Id.ToString());
        }

        private RoleInfo AddRole(BaseRole baseRole)
        {
            if (_roles.TryGetValue(baseRole.For(Module), out var existing)) return existing;
            var role = AddRole(baseRole.For(Module));
            role.ImplicitRoles = baseRole.ImplicitRoles.Select(AddRole).ToList();
            return role;
        }

        internal static Guid NameGuid(string name) => Guid.ParseExact(MD5Hash.ForString(name.ToLowerInvariant()), "N");

        #region IPrincipalStore

        public Task<IPrincipal> FindPrincipalAsync(Guid id) => Task.FromResult<IPrincipal>(Locked(d => d.FindUser(id)?.ToPrincipal()));

        public Task<IPrincipal> FindPrincipalAsync(string name) => Task.FromResult<IPrincipal>(Locked(d => d.FindUser(name)?.ToPrincipal()));

        public Task<IPrincipal> AddAsync(IPrincipal principal)
        {
            lock (_lock)
            {
                var domainName = principal.Name.Contains('@') ? principal.Name.Substring(principal.Name.IndexOf('@') + 1) : principal.Domain?.Name;
                var domain = FindDomain(domainName) ?? throw new ArgumentException("Unknown domain: " + domainName);
                var name = principal.Name.Contains('@') ? principal.Name : principal.Name + "@" + domain.Name;
                if (FindUser(name) != null) throw new ArgumentException("The principal exists already: " + name);
                var user = new User(principal.Id == Guid.Empty ? NameGuid(name) : principal.Id, name, domain, null, ExpandRoles(principal.Roles?.Select(r => r.Name) ?? Enumerable.Empty<string>()));
                _users.Add(user);
                return Task.FromResult<IPrincipal>(user.ToPrincipal());
            }
        }

        public Task<IPrincipal> UpdateAsync(IPrincipal principal)
        {
            lock (_lock)
            {
                var user = FindUser(principal.Id) ?? throw new KeyNotFoundException("Unknown principal: " + principal.Id);
                user.Name = principal.Name ?? user.Name;
                user.Roles = ExpandRoles(principal.Roles?.Select(r => r.Name) ?? Enumerable.Empty<string>());
                return Task.FromResult<IPrincipal>(user.ToPrincipal());
            }
        }

        public Task DeleteAsync(IPrincipal principal) => DeleteAsync(principal.Id);

        public Task DeleteAsync(Guid id)
        {
            lock (_lock)
            {
                if (_users.RemoveAll(u => u.Id == id) == 0) throw new KeyNotFoundException("Unknown principal: " + id);
            }
            return Task.CompletedTask;
        }

        #endregion

        internal sealed class User
        {
            public User(Guid id, string name, DomainInfo domain, string password, List<RoleInfo> roles)
            {
                Id = id;
                Name = name;
                Domain = domain;
                Password = password;
                Roles = roles;
            }

            public Guid Id { get; }
            public string Name { get; set; }
            public DomainInfo Domain { get; }
            public string Password { get; }
            public List<RoleInfo> Roles { get; set; }

            public Principal ToPrincipal()
            {
                var domain = new Domain { Huid = Domain.Huid, Name = Domain.Name };
                return new Principal(Id, Name, domain, new[] { domain }, Roles.ToList(), PasswordProviderType);
            }
        }
    }

    /// <summary>The password provider: the primary (and only) principal source of the directory.</summary>
    public sealed class PasswordProvider : IAuthenticationProvider, IPasswordAuthentication
    {
        private readonly UserDirectory _directory;

        public PasswordProvider(UserDirectory directory) => _directory = directory;

        public string Name => "Password";
        public string ProviderType => UserDirectory.PasswordProviderType;
        public bool IsPrimary => true;
        public string Configuration => "";
        public Hashing.Algorithms PasswordHashingAlgorithm => _directory.PasswordHashing;

        /// <summary>Arguments: username (name@domain, or name with the domain as third argument) and password.</summary>
        public Task<IAuthenticationPrincipal> AuthenticateAsync(params object[] arguments) =>
            AuthenticateAsync(arguments.ElementAtOrDefault(0) as string, arguments.ElementAtOrDefault(1) as string, arguments.ElementAtOrDefault(2) as string);

        public Task<IAuthenticationPrincipal> AuthenticateAsync(string username, string password, string domain)
        {
            var name = string.IsNullOrEmpty(domain) ? username : username + "@" + domain;
            var user = _directory.Locked(d => d.FindUser(name ?? ""));
            var hash = Hashing.Get(PasswordHashingAlgorithm);
            if (user?.Password == null || !string.Equals(hash.ComputeHash(user.Password), password, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("The username or password is incorrect.");
            return Task.FromResult<IAuthenticationPrincipal>(user.ToPrincipal());
        }

        public Task<IAuthenticationPrincipal> CreatePrincipalAsync(IPrincipal principal) =>
            Task.FromResult<IAuthenticationPrincipal>(_directory.Locked(d => d.FindUser(principal.Id))?.ToPrincipal()
                ?? throw new UnauthorizedAccessException("Unknown principal: " + principal.Name));

        public Task SyncAsync() => Task.CompletedTask;
    }

    /// <summary>The project's AuthenticationManager over the directory: its sessions are kept in the directory.</summary>
    public sealed class DirectoryAuthenticationManager : AuthenticationManager
    {
        private readonly UserDirectory _directory;
        private readonly PasswordProvider _provider;

        public DirectoryAuthenticationManager(UserDirectory directory)
            : base(directory)
        {
            _directory = directory;
            _provider = new PasswordProvider(directory);
        }

        public override Task<IAuthenticationProvider> GetPrimaryPrincipalSourceProviderAsync() => Task.FromResult<IAuthenticationProvider>(_provider);

        public override Task<IAuthenticationProvider> FindProviderAsync(string type) =>
            Task.FromResult<IAuthenticationProvider>(string.Equals(type, _provider.ProviderType, StringComparison.OrdinalIgnoreCase) ? _provider : null);

        public override Task<IAuthenticationProvider> FindProviderAsync<TProvider>() => Task.FromResult<IAuthenticationProvider>(_provider is TProvider ? _provider : null);

        public override Task SyncPrincipalsAsync() => _provider.SyncAsync();

        protected override bool TryPersistSession(ISession session, out Task completionTask)
        {
            _directory.Locked(d => d.Sessions.Add(new SessionDetails
            {
                Id = session.Id, DomainId = session.DomainId, SecurityContext = session.SecurityContext, PrincipalId = session.PrincipalId,
                PrincipalName = session.PrincipalName, AuthProvider = session.AuthProvider, AuthProviderType = session.AuthProviderType,
                UserAgent = session.UserAgent, RemoteIp = session.RemoteIp, Created = session.Created, LastUpdate = session.LastUpdate,
            }));
            completionTask = Task.CompletedTask;
            return true;
        }
    }
}
