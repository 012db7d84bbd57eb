/*
 * Supplies the Android set of policies. DeviceAdmin and ForbidHeadset each create their policy on
 * the first read and return the cached object after that; ForbidHeadset is a NeverSetPolicy named
 * after the property. Enumerating the object yields the values of the class's declared properties,
 * gathered by reflection once and then cached.
 */
using Android.Content;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Policies;
using MiroNor.Common.Log;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MiroNor.Common.Droid.Application.Policies
{
    public class Policies : IPolicies
    {
        private readonly Context _context;
        private readonly ILogging _logging;
        private IEnumerable<IPolicy> _policies;
        private IPolicy _deviceAdmin;
        private IPolicy _forbidHeadset;

        public Policies([NotNull] Context context, [NotNull] ILogging logging)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _logging = logging ?? throw new ArgumentNullException(nameof(logging));
        }

        [NotNull]
        public virtual IPolicy DeviceAdmin => GetDeviceAdmin();

        [NotNull]
        public virtual IPolicy ForbidHeadset => GetForbidHeadset();

        private IPolicy GetDeviceAdmin()
        {
            return _deviceAdmin ?? (_deviceAdmin = new DeviceAdmin(_context, _logging));
        }

        #region Unsupported Ops in Android

        private IPolicy GetForbidHeadset()
        {
            return _forbidHeadset ?? (_forbidHeadset = new NeverSetPolicy(nameof(ForbidHeadset)));
        }

        #endregion

        IEnumerator<IPolicy> IEnumerable<IPolicy>.GetEnumerator()
        {
            // Uses typeof(Policies), so only properties declared on this class are read, not ones
            // a subclass adds, though overridden getters still run by virtual dispatch. OfType
            // drops any value that is not an IPolicy. The list is built on the first enumeration
            // and reused afterwards.
            return (_policies ?? (_policies = typeof(Policies).GetTypeInfo().DeclaredProperties
                .Select(p => p.GetValue(this))
                .OfType<IPolicy>()
                .ToList())).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<IPolicy>)this).GetEnumerator();
        }
    }
}
