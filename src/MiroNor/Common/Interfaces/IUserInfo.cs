using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Interfaces
{
    /// <summary>
    /// What is known about a user.
    /// </summary>
    public interface IUserInfo
    {
        /// <summary>
        /// The key Extend uses to look up the full user.
        /// </summary>
        Guid Id { get; }

        [NotNull]
        IDomain Domain { get; }

        [NotNull]
        string UserName { get; }

        string FirstName { get; }

        string MiddleName { get; }

        string LastName { get; }

        string Language { get; }

        /// <summary>
        /// Never null; an empty sequence means no other domains.
        /// </summary>
        [NotNull]
        IEnumerable<IDomain> AllowedDomains { get; }

        [NotNull]
        IEnumerable<IRole> Roles { get; }

        [NotNull]
        IEnumerable<IAddress> GetAddresses();

        [NotNull]
        IEnumerable<IParameter> GetParameters();
    }

    /// <summary>
    /// A user info of which only some fields were filled in; the others may be looked up elsewhere.
    /// </summary>
    public interface IPartialUserInfo : IUserInfo
    {
        /// <summary>
        /// Properties whose flags are set hold real values; Extend keeps them and fetches only the
        /// rest.
        /// </summary>
        UserInfoFields ValidFields { get; }
    }

    /// <summary>
    /// The fields of an <see cref="IUserInfo"/>.
    /// </summary>
    [Flags]
    public enum UserInfoFields
    {
        /// <summary>
        /// Flags to combine: FirstName | LastName is 4 + 16 = 20.
        /// </summary>
        None = 0,
        UserId = 1,
        UserName = 1 << 1,
        FirstName = 1 << 2,
        MiddleName = 1 << 3,
        LastName = 1 << 4,
        Language = 1 << 5,
        Roles = 1 << 6,
        AllowedDomains = 1 << 7,
        Addresses = 1 << 8,
        Parameters = 1 << 9
    }

    /// <summary>
    /// Looks users up.
    /// </summary>
    public interface IUserProvider
    {
        /// <summary>
        /// Finds the user whose fields (by <see cref="IUserInfo"/> property name, parameter name or address type) match <paramref name="filter"/>.
        /// </summary>
        bool TryGet([NotNull] IDictionary<string, object> filter, out IUserInfo user);
    }
}
