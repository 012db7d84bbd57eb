/*
 * Describes one device registration. It covers the domain, user, device, company, application key,
 * version and platform behind it, its reporting interval, the timestamps of its life cycle, its
 * status and a list of typed parameters.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Device;

namespace MiroNor.DeviceRegistration.Common.Model
{
    public interface IRegistration
    {
        Guid Id { get; }
        Guid DomainId { get; }
        [CanBeNull] string DomainName { get; }

        [NotNull] string Name { get; }

        [NotNull] Guid UserId { get; }
        [CanBeNull] string UserName { get; }

        [NotNull] string DeviceId { get; }
        [NotNull] string CompanyId { get; }
        [NotNull] string ApplicationKey { get; }

        [NotNull] string Version { get; }
        TimeSpan Interval { get; }

        DateTime InitialRegistration { get; }
        DateTime LastRegistration { get; }
        DateTime NextRegistration { get; }
        DateTime LastUpdate { get; }
        DateTime LifeSign { get; }
        Guid InstanceId { get; }
        /// <summary>
        /// Status is a flags value, so it can combine several states at once, such as Registered
        /// with Late.
        /// </summary>
        RegistrationStatus Status { get; }
        OperatingSystems DevicePlatform { get; }

        [NotNull, ItemNotNull] IEnumerable<IRegistrationParameter> Parameters { get; }
    }
}
