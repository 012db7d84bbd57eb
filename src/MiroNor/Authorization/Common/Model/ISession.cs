/*
 * Stored session record: principal id and name, security context, creation and last-update times,
 * the provider name and type used, and the user agent and remote IP, both of which can be null.
 */
using System;
using MiroNor.Common;
using MiroNor.Common.Persistance;
using MiroNor.Common.Annotations;

namespace MiroNor.Authorization.Common.Model {
    public interface ISession: IEntity {
        Guid PrincipalId { get; }

        Guid SecurityContext { get; }

        DateTime Created { get; }
        DateTime LastUpdate { get; }

        string AuthProviderType { get; }

        string AuthProvider { get; }

        string PrincipalName { get; }

        [CanBeNull]
        string UserAgent { get; }

        [CanBeNull]
        string RemoteIp { get; }
    }
}
