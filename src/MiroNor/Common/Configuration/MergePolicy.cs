/*
 * Supplies the default rule for merging one property value from a later source onto an earlier
 * one. The later value wins unless it is null or, for value types, equal to the type's default.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MiroNor.Common.Device;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Configuration
{
    public static class MergePolicy
    {
        public static IMergePolicy Default { get; } = new DefaultMergePolicy();

        private class DefaultMergePolicy : IMergePolicy
        {
            private readonly Dictionary<Type, object> _defaultsCache = new Dictionary<Type, object>();

            public object GetMergedValue(PropertyInfo property, object leftHandValue, object rightHandValue)
            {
                if (rightHandValue == null)
                {
                    return leftHandValue;
                }

                if (property.PropertyType.GetTypeInfo().IsValueType)
                {
                    // A default instance is created once per property type and reused. Example: a
                    // left TimeSpan of five minutes and a right TimeSpan.Zero keep five minutes,
                    // and left true with right false keeps true. A later source therefore cannot
                    // set a value type back to its default.
                    var defaultValue = _defaultsCache.GetOrAdd(property.PropertyType, Activator.CreateInstance);
                    if (!Equals(rightHandValue, defaultValue))
                    {
                        return rightHandValue;
                    }

                    return leftHandValue;
                }

                // A non-null reference value always wins over the earlier one.
                return rightHandValue;
            }
        }
    }
}
