/*
 * Two IUserInfo implementations. UserInfo is mutable and records which fields have been set in a
 * UserInfoFields flag set. Its constructors seed that set, each name setter adds its own flag, and
 * ValidFields adds flags for lists that are not empty. Build instead returns the private
 * LazyUserInfo. That class works out each field only on first access, from either a callback or a
 * fixed value, and keeps the result. It has no ValidFields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Primitives
{
    public sealed class UserInfo : IPartialUserInfo
    {
        private UserInfoFields _validFields;

        /// <summary>
        /// The chained constructors run innermost first. The three-argument body sets UserId,
        /// UserName and AllowedDomains, the two-argument body adds UserId, and then this body
        /// overwrites the set with UserName alone. ValidFields still reports AllowedDomains,
        /// because the placeholder domain is in the list.
        /// </summary>
        public UserInfo([NotNull]string userName) : this(Guid.NewGuid(), userName)
        {
            _validFields = UserInfoFields.UserName;
        }

        /// <summary>
        /// Uses a placeholder domain named "n.a." with its own new Guid. That domain becomes both
        /// Domain and the only allowed domain.
        /// </summary>
        public UserInfo(Guid userId, [NotNull] string userName) : this(userId, userName, MiroNor.Common.Primitives.Domain.New("n.a.")) 
        {
            _validFields |= UserInfoFields.UserId;
        }

        /// <summary>
        /// The two shorter constructors chain through this(), so these initializers run once,
        /// inside the three-argument constructor, before its body adds to _allowedDomains.
        /// </summary>
        private readonly List<IDomain>  _allowedDomains = new List<IDomain>();
        private readonly List<IRole>    _roles          = new List<IRole>();
        private readonly List<IAddress> _addresses      = new List<IAddress>();
        private readonly List<IParameter> _parameters     = new List<IParameter>();

        /// <summary>
        /// The names and language start empty, and their flags stay unset until a setter runs.
        /// </summary>
        private string _firstName = "";
        private string _middleName = "";
        private string _lastName = "";
        private string _language = "";


        public UserInfo(Guid userId, [NotNull] string userName, [NotNull] IDomain domain)
        {
            // AllowedDomains is stored as an explicit flag here, so ValidFields keeps reporting it
            // even if Domains is later cleared.
            _validFields = UserInfoFields.UserId | UserInfoFields.UserName | UserInfoFields.AllowedDomains;
            Id = userId;
            UserName = userName;
            Domain = domain;
            _allowedDomains.Add(domain);
        }

        public Guid Id { get; }
        [NotNull]public IDomain Domain { get; }
        [NotNull]public string UserName { get; }

        /// <summary>
        /// Each setter stores the value and adds its flag, even when the value is null or empty. No
        /// code clears a flag again.
        /// </summary>
        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                _validFields |= UserInfoFields.FirstName;
            }
        }

        public string MiddleName
        {
            get => _middleName;
            set
            {
                _middleName = value;
                _validFields |= UserInfoFields.MiddleName;
            }
        }

        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                _validFields |= UserInfoFields.LastName;
            }
        }

        public string Language
        {
            get => _language;
            set
            {
                _language = value;
                _validFields |= UserInfoFields.Language;
            }
        }
        
        /// <summary>
        /// These return the live backing lists, so items added or removed through them change what
        /// ValidFields reports.
        /// </summary>
        public IList<IDomain> Domains => _allowedDomains;

        public IList<IRole> Roles => _roles;

        public IList<IAddress> Addresses => _addresses;

        public IList<IParameter> Parameters => _parameters;

        /// <summary>
        /// Example: new UserInfo("bob") followed by one Roles.Add gives UserName from the stored
        /// flags, plus AllowedDomains and Roles from the list counts.
        /// </summary>
        public UserInfoFields ValidFields
        {
            get
            {
                var result = _validFields;
                if (_allowedDomains.Count > 0) result |= UserInfoFields.AllowedDomains;
                if (_roles.Count > 0) result |= UserInfoFields.Roles;
                if (_addresses.Count > 0) result |= UserInfoFields.Addresses;
                if (_parameters.Count > 0) result |= UserInfoFields.Parameters;
                return result;
            }
        }

        /// <summary>
        /// These IUserInfo members expose the same list instances as Domains, Roles, Addresses and
        /// Parameters, typed as enumerables.
        /// </summary>
        [NotNull]
        IEnumerable<IDomain> IUserInfo.AllowedDomains => _allowedDomains;

        [NotNull]
        IEnumerable<IRole> IUserInfo.Roles => _roles;

        [NotNull]
        IEnumerable<IAddress> IUserInfo.GetAddresses() => _addresses;

        [NotNull]
        IEnumerable<IParameter> IUserInfo.GetParameters() => _parameters;

        /// <summary>
        /// For each field a callback takes priority over a plain value when both are given, and
        /// neither is read until that field is first accessed. For example, firstName "Ann" with
        /// getFirstName returning "Bo" yields "Bo".
        /// </summary>
        [NotNull]
        public static IUserInfo Build(
            Guid userId,
            [NotNull] string userName,
            [NotNull] IDomain domain,
            [CanBeNull] string firstName = null,
            [CanBeNull] Func<string> getFirstName = null,
            [CanBeNull] string middleName = null,
            [CanBeNull] Func<string> getMiddleName = null,
            [CanBeNull] string lastName = null,
            [CanBeNull] Func<string> getLastName = null,
            [CanBeNull] string language = null,
            [CanBeNull] Func<string> getLanguage = null,
            [CanBeNull] IEnumerable<IRole> roles = null,
            [CanBeNull] Func<IEnumerable<IRole>> getRoles = null,
            [CanBeNull] IEnumerable<IDomain> domains = null,
            [CanBeNull] Func<IEnumerable<IDomain>> getDomains = null,
            [CanBeNull] IEnumerable<IAddress> addresses = null,
            [CanBeNull] Func<IEnumerable<IAddress>> getAddresses = null,
            [CanBeNull] IEnumerable<IParameter> parameters = null,
            [CanBeNull] Func<IEnumerable<IParameter>> getParameters = null
        )
        {
            return new LazyUserInfo(
                userId,
                userName,
                domain,
                () => getFirstName != null ? getFirstName() : firstName,
                () => getMiddleName != null ? getMiddleName() : middleName,
                () => getLastName != null ? getLastName() : lastName,
                () => getLanguage != null ? getLanguage() : language,
                () => getRoles != null ? getRoles() : roles,
                () => getDomains != null ? getDomains() : domains,
                () => getAddresses != null ? getAddresses() : addresses,
                () => getParameters != null ? getParameters() : parameters
            );
        }

        /// <summary>
        /// Each field is backed by a Lazy&lt;T&gt; built from a factory, in its default thread-safe
        /// mode. The value is computed at most once per instance and then cached. If a callback
        /// throws, the exception is cached and thrown again on later reads.
        /// </summary>
        private sealed class LazyUserInfo : IUserInfo
        {
            private readonly Lazy<string> _firstName;
            private readonly Lazy<string> _middleName;
            private readonly Lazy<string> _lastName;
            private readonly Lazy<string> _language;
            private readonly Lazy<List<IDomain>> _allowedDomains;
            private readonly Lazy<List<IRole>> _roles;
            private readonly Lazy<List<IAddress>> _addresses;
            private readonly Lazy<List<IParameter>> _parameters;

            public LazyUserInfo(
                Guid userId,
                string userName,
                IDomain domain,
                Func<string> getFirstName,
                Func<string> getMiddleName,
                Func<string> getLastName,
                Func<string> getLanguage,
                Func<IEnumerable<IRole>> getRoles,
                Func<IEnumerable<IDomain>> getDomains,
                Func<IEnumerable<IAddress>> getAddresses,
                Func<IEnumerable<IParameter>> getParameters
            )
            {
                Id = userId;
                UserName = userName;
                Domain = domain;
                _firstName = new Lazy<string>(getFirstName);
                _middleName = new Lazy<string>(getMiddleName);
                _lastName = new Lazy<string>(getLastName);
                _language = new Lazy<string>(getLanguage);
                _allowedDomains = new Lazy<List<IDomain>>(() =>
                {
                    // The primary domain is appended after any supplied domains, so it always
                    // comes last. If the callback returns null, the list holds only the primary
                    // domain, and a supplied copy of that domain is not removed, so it can appear
                    // twice.
                    var ret = getDomains()?.ToList() ?? new List<IDomain>();
                    ret.Add(domain);
                    return ret;
                });
                // A null result becomes an empty list. ToList copies the source, so later changes
                // to the source are not seen.
                _roles = new Lazy<List<IRole>>(() => getRoles()?.ToList() ?? new List<IRole>());
                _addresses = new Lazy<List<IAddress>>(() => getAddresses()?.ToList() ?? new List<IAddress>());
                _parameters = new Lazy<List<IParameter>>( () => getParameters()?.ToList() ?? new List<IParameter>() );
            }
            public Guid Id { get; }
            public IDomain Domain { get; }
            public string UserName { get; }

            /// <summary>
            /// Lazy caches a null, and the fallback is applied on each read: empty string for
            /// names, "en" for language.
            /// </summary>
            public string FirstName => _firstName.Value ?? "";
            public string MiddleName => _middleName.Value ?? "";
            public string LastName => _lastName.Value ?? "";
            public string Language => _language.Value ?? "en";

            IEnumerable<IDomain> IUserInfo.AllowedDomains => _allowedDomains.Value;

            IEnumerable<IRole> IUserInfo.Roles => _roles.Value;

            IEnumerable<IAddress> IUserInfo.GetAddresses() => _addresses.Value;

            IEnumerable<IParameter> IUserInfo.GetParameters() => _parameters.Value;
            
            /// <summary>
            /// These return the same cached List instances as the IUserInfo members, so changes
            /// made through one are visible through the other.
            /// </summary>
            public IList<IDomain> Domains => _allowedDomains.Value;

            public IList<IRole> Roles => _roles.Value;

            public IList<IAddress> Addresses => _addresses.Value;
            public IList<IParameter> Parameters => _parameters.Value;

        }

    }
}
