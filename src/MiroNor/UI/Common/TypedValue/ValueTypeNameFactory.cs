/*
 * Caches one multilingual display name per ValueTypes value, building it on first request from the
 * resource key "ValueType_" followed by the enum value's name. The cache is static and shared by
 * every caller. ToDisplayName exposes the same lookup as a delegate. Instance is a lazily created
 * singleton whose lock uses the cache dictionary as its monitor.
 */
using MiroNor.Common.Parameters;
using MiroNor.UI.Common.Resources;
using MiroNor.Common.Text;
using System;
using MiroNor.Common.Extensions;
using System.Collections.Generic;

namespace MiroNor.UI.Common.TypedValue
{
    public sealed class ValueTypeNameFactory
    {
        private static volatile ValueTypeNameFactory _instance;

        private static readonly Dictionary<ValueTypes, MultiLingualText> MultiLingualTextDictionary = new Dictionary<ValueTypes, MultiLingualText>();

        public static Func<ValueTypes, MultiLingualText> ToDisplayName { get; } = GetOrAddDisplayName;

        private ValueTypeNameFactory() { }

        public static MultiLingualText GetOrAddDisplayName(ValueTypes valueType)
        {
            if (!MultiLingualTextDictionary.ContainsKey(valueType))
            {
                // The enum converts through ToString, so a named member contributes its name and
                // an undefined numeric value contributes its digits.
                MultiLingualTextDictionary.Add(valueType, Strings.ResourceManager.MakeMultiLingualText("ValueType_" + valueType));
            }
            return MultiLingualTextDictionary[valueType];
        }

        public static ValueTypeNameFactory Instance
        {
            get
            {
                // The volatile field lets the fast path skip the lock once the instance exists.
                // The second null check inside the lock stops two racing callers from each
                // creating an instance.
                if (_instance != null)
                {
                    return _instance;
                }
                lock (MultiLingualTextDictionary)
                {
                    if (_instance == null)
                        _instance = new ValueTypeNameFactory();
                }
                return _instance;
            }
        }
    }
}
