/*
 * Builds permission requests from delegates: the demand is read through a function on every
 * access, and the grant check runs a supplied function. The three Create overloads all lead to the
 * last one, which is the only one that checks permissions for null. The first two wrap a fixed
 * demand in a lambda.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Application.Permissions
{
    public sealed class PermissionRequest : IPermissionRequestWithResult
    {
        private readonly Func<PermissionDemand> _getDemand;

        private readonly Func<CancellationToken, Task<bool>> _isGranted;

        private PermissionRequest(
                IEnumerable<IPermission> permissions,
                Func<CancellationToken, Task<bool>> isGranted,
                Func<PermissionDemand> getDemand,
                string reason)
        {
            _getDemand = getDemand;
            _isGranted = isGranted;

            Permissions = permissions;
            Reason = reason;
        }

        public IEnumerable<IPermission> Permissions { get; }
        /// <summary>
        /// Not cached: a getter that returns changing values makes Demand change between reads.
        /// </summary>
        public PermissionDemand Demand => _getDemand();
        public string Reason { get; }

        public Task<bool> IsGranted(CancellationToken token)
        {
            // With no grant function, for example when a null isGranted is passed to Create, the
            // request counts as granted.
            return _isGranted?.Invoke(token) ?? Task.FromResult(true);
        }

        /// <summary>
        /// Returns the base interface because the stored grant function throws
        /// NotSupportedException; casting the result and calling IsGranted fails that way. Demand
        /// defaults to Required.
        /// </summary>
        public static IPermissionRequest Create(
                [NotNull] IEnumerable<IPermission> permissions,
                PermissionDemand demand = PermissionDemand.Required,
                string reason = null)
        {
            return Create(
                    permissions,
                    _ => throw new NotSupportedException(),
                    () => demand,
                    reason);
        }

        public static IPermissionRequestWithResult Create(
                [NotNull] IEnumerable<IPermission> permissions,
                [NotNull] Func<CancellationToken, Task<bool>> isGranted,
                PermissionDemand demand = PermissionDemand.Required,
                string reason = null)
        {
            return Create(
                    permissions,
                    isGranted,
                    () => demand,
                    reason);
        }

        public static IPermissionRequestWithResult Create(
                [NotNull] IEnumerable<IPermission> permissions,
                [NotNull] Func<CancellationToken, Task<bool>> isGranted,
                Func<PermissionDemand> getPermissionDemand,
                string reason = null)
        {
            // Only permissions is checked. A null isGranted is accepted and makes IsGranted return
            // true.
            if (permissions == null)
            {
                throw new ArgumentNullException(nameof(permissions));
            }

            return new PermissionRequest(
                    permissions,
                    isGranted,
                    getPermissionDemand,
                    reason);
        }
    }
}
