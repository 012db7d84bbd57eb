/*
 * Gives permission managers a thread-safe registry of requests and leaves granting and checking to
 * derived classes. Those classes read the registry through GetPermissionRequests.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Application.Permissions
{
    public abstract class PermissionManagerBase : IPermissionManager
    {
        /// <summary>
        /// Used as a set: only the keys matter and every value is null. A request registered twice
        /// is stored once, by the request's own equality.
        /// </summary>
        private readonly ConcurrentDictionary<IPermissionRequest, object> _permissionRequests =
                new ConcurrentDictionary<IPermissionRequest, object>();

        public abstract Task GrantAll(CancellationToken token);

        public abstract Task<bool> TryGrantAll(CancellationToken token);

        public abstract Task<bool> TryGrant(IPermissionRequest permissionRequest, CancellationToken token);

        public abstract Task<bool> TryGrant(IPermission permission, string reason, CancellationToken token);

        public abstract Task<bool> IsGranted(IPermission permission, CancellationToken token);

        public void Register(IPermissionRequest permissionRequest)
        {
            _permissionRequests.TryAdd(permissionRequest, null);
        }

        public void Unregister(IPermissionRequest permissionRequest)
        {
            _permissionRequests.TryRemove(permissionRequest, out var _);
        }

        /// <summary>
        /// Returns a new list copy, so derived classes can iterate while others register or
        /// unregister. The dictionary does not define the order.
        /// </summary>
        protected IList<IPermissionRequest> GetPermissionRequests()
        {
            return _permissionRequests.Keys.ToList();
        }
    }
}
