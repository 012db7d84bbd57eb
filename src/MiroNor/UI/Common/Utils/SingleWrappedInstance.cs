/*
 * Holds one reference that may be set only once. Reading it before it is set throws. Setting it
 * again to the same reference is accepted, while a different reference throws.
 */
using System;
using System.Threading;
using MiroNor.Common.Extensions;

namespace MiroNor.UI.Common.Utils
{
    public abstract class SingleWrappedInstance<TWrapped> where TWrapped:class
    {
        // non-owning
        private TWrapped _instance;

        public TWrapped Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new InvalidOperationException("Using a single-valued wrapped instance before it was set! (" + typeof(TWrapped).Name + ")");
                }

                return _instance;
            }
            set
            {
                // The atomic swap stores value only while the field is still null, so when two
                // threads race, one wins and the other throws unless it passed the same reference.
                // Setting null leaves the field unset and does not throw.
                var cmp = Interlocked.CompareExchange(ref _instance, value, null);
                if (cmp != null && !ReferenceEquals(cmp, value))
                {
                    throw new InvalidOperationException("Setting the instance of a single-valued wrapped instance to a different value is not allowed! (" + typeof(TWrapped).Name + ")");
                }
            }
        }
    }
}
