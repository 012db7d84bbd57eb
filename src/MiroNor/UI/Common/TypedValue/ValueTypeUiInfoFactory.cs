/*
 * Hands out UI info for each ValueTypes value, using a registered instance when one exists and
 * otherwise the fallback built at construction. The constructor uses reflection to find, per value
 * type, the ValueTypeUiInfoWrapper constructor that takes IValueTypeUiInfo of that storage type.
 * The non-generic For can then wrap either candidate. Later registrations replace the fallback for
 * subsequent lookups.
 */
using MiroNor.Common.Parameters;
using MiroNor.UI.Common.Dialog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace MiroNor.UI.Common.TypedValue
{
    public sealed class ValueTypeUiInfoFactory : IValueTypeUiInfoFactory
    {
        private readonly ConcurrentDictionary<ValueTypes, ConstructorInfo> _wrapperConstructors = new ConcurrentDictionary<ValueTypes, ConstructorInfo>();
        private readonly ConcurrentDictionary<ValueTypes, object> _registrations = new ConcurrentDictionary<ValueTypes, object>();
        private readonly ConcurrentDictionary<ValueTypes, FallbackValueTypeUiInfo> _fallbacks = new ConcurrentDictionary<ValueTypes, FallbackValueTypeUiInfo>();

        public ValueTypeUiInfoFactory(IDialogFeature dialogFeature)
        {
            var interfaceType = typeof(IValueTypeUiInfo<>);
            var wrapperType = typeof(ValueTypeUiInfoWrapper);
            foreach (var vt in Enum.GetValues(typeof(ValueTypes)).Cast<ValueTypes>())
            {
                // Values of 65500 and above get neither a fallback nor a wrapper constructor, so
                // looking them up without a registration throws KeyNotFoundException.
                if ((int)vt >= 65500)
                    continue;
                var valueTypeInfo = ValueTypeInfo.For(vt);
                var genericInterfaceType = interfaceType.MakeGenericType(valueTypeInfo.StorageType);
                // This relies on the wrapper having a public constructor whose single parameter is
                // exactly this closed interface type.
                ConstructorInfo wrapperConstructor = wrapperType.GetConstructor(new Type[] { genericInterfaceType });
                _wrapperConstructors[vt] = wrapperConstructor;
                _fallbacks[vt] = new FallbackValueTypeUiInfo(valueTypeInfo, dialogFeature);
            }
        }

        public IValueTypeUiInfo<TStorageType> For<TStorageType>(ValueTypes valueType)
        {
            if (_registrations.TryGetValue(valueType, out object result))
            {
                // The as-cast gives null when TStorageType differs from the registered instance's
                // storage type. The same applies to the fallback below for storage types it does
                // not implement.
                return result as IValueTypeUiInfo<TStorageType>;
            }
            else
            {
                return _fallbacks[valueType] as IValueTypeUiInfo<TStorageType>;
            }
        }

        public IValueTypeUiInfo For(ValueTypes valueType)
        {
            var candidate = _registrations.TryGetValue(valueType, out object result) ? result : _fallbacks[valueType];
            // Reflection passes the candidate to the wrapper constructor, so a registration whose
            // storage type does not match the constructor's parameter fails here with an
            // ArgumentException.
            return (IValueTypeUiInfo)_wrapperConstructors[valueType].Invoke(new object[] { candidate });
        }

        public void RegisterValueType<TStorageType>(ValueTypes valueType, IValueTypeUiInfo<TStorageType> instance)
        {
            // Re-registering replaces the earlier instance, and nothing checks that TStorageType
            // matches the value type's storage type.
            _registrations[valueType] = instance;
        }
    }
}
