/*
 * Holds the permission requests a receiver app needs, each as a property that derived classes
 * assign, and lets callers enumerate the whole set. Enumeration reflects over the properties
 * declared on PermissionsBase itself, reads each one's value from this instance, keeps only
 * non-null request objects and caches that list on first use. Derived classes must therefore
 * assign every property before anything enumerates, because later assignments are not picked up.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MiroNor.Common.Application.Permissions;

namespace MiroNor.NotificationReceiver.Portable
{
    public abstract class PermissionsBase : IPermissions
    {
        /// <summary>
        /// Null until the first enumeration; after that it is the fixed list that every later
        /// enumerator walks.
        /// </summary>
        private IEnumerable<IPermissionRequestWithResult> _permissionRequests;

        public IPermissionRequestWithResult CanReceivePns { get; protected set; }
        
        public IPermissionRequestWithResult AccessNetwork { get; protected set; }

        public IPermissionRequestWithResult ShowOverLockScreen { get; protected set; }

        public IPermissionRequestWithResult ChangeWifiState { get; protected set; }

        public IPermissionRequestWithResult Vibrate { get; protected set; }

        public IPermissionRequestWithResult ShowSystemAlert { get; protected set; }

        public IPermissionRequestWithResult ReadPhoneState { get; protected set; }

        public IPermissionRequestWithResult ReceiveSms { get; protected set; }

        public IPermissionRequestWithResult ReadWriteFileStorage { get; protected set; }

        public IPermissionRequestWithResult ChangeRingMode { get; protected set; }

        public IPermissionRequestWithResult IgnoreBatteryOptimization { get; protected set; }

        public IPermissionRequestWithResult ForbidAutoRevokePermission { get; protected set; }
        
        public IEnumerator<IPermissionRequestWithResult> GetEnumerator()
        {
            if (_permissionRequests == null)
                _permissionRequests = typeof(PermissionsBase).GetTypeInfo().DeclaredProperties
                    .Select(p => p.GetValue(this))
                    .OfType<IPermissionRequestWithResult>()
                    .ToList();

            return _permissionRequests.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    }
}
