using System;
using System.ComponentModel;
using System.Security.Principal;

namespace MiroNor.Authorization.Common
{
    /// <summary>
    /// Authentication state of a user. Implementations raise PropertyChanged so that observers see
    /// changes such as validity ending.
    /// </summary>
    public interface IAuthenticationInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Indicates whether the authentication info is still valid.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Gets a <see cref="DateTime"/> value determining when the authentication info expiration date.
        /// If IsValid is false, then Expires is implied to have already occured and info is expired.
        /// </summary>
        DateTime Expires { get; }

        /// <summary>
        /// Gets a <see cref="DateTime"/> value determining when the authentication info was created.
        /// </summary>
        DateTime Created { get; }

        /// <summary>
        /// Gets a <see cref="DateTime"/> value determining when the authentication info was last stored.
        /// </summary>
        DateTime Updated { get; }

        /// <summary>
        /// Gets a <see cref="IIdentity"/> instance representing the authentication info user.
        /// </summary>
        IIdentity Identity { get; }

        /// <summary>
        /// Gets a <see cref="IPrincipal"/> instance representing the authentication info user and its associated roles.
        /// </summary>
        System.Security.Principal.IPrincipal Principal { get; }
    }
}
