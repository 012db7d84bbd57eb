/*
 * Provides a permission request whose check always reports a denial. Instances come only from
 * Create, because the constructor is private. Each one carries the given permissions with Optional
 * demand and an empty reason.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Application.Permissions
{
    public class AlwaysDeniedPermissionRequest : IPermissionRequestWithResult
    {
        private AlwaysDeniedPermissionRequest(params IPermission[] permissions)
        {
            Permissions = permissions;
            Demand = PermissionDemand.Optional;
            Reason = string.Empty;
        }

        public IEnumerable<IPermission> Permissions { get; }
        public PermissionDemand Demand { get; }
        public string Reason { get; }

        /// <summary>
        /// Ignores the token and returns an already completed false result.
        /// </summary>
        public Task<bool> IsGranted(CancellationToken token)
        {
            return Task.FromResult(false);
        }

        public static IPermissionRequestWithResult Create(params IPermission[] permissions)
        {
            return new AlwaysDeniedPermissionRequest(permissions);
        }
    }
}
