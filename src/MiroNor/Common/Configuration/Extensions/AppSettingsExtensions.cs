/*
 * Flattens a sequence of application settings objects into nested dictionaries, keyed first by
 * ApplicationKey and then by property name, with every property value turned into a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace MiroNor.Common.Configuration.Extensions
{
    public static class AppSettingsExtensions
    {
        /// <summary>
        /// Only the first settings object per ApplicationKey is kept, and later ones with the same
        /// key are skipped. Null property values stay null. String.Join turns null elements of a
        /// collection into empty strings.
        /// </summary>
        public static Dictionary<String, IDictionary<String, Object>> ProcessSettings(this IEnumerable<IAppSettings> appSettings)
        {
            var appSettingsPerKeys = new Dictionary<String, IDictionary<String, Object>>();
            foreach(var settings in appSettings)
            {
                var key = settings.ApplicationKey;
                if(appSettingsPerKeys.ContainsKey(key))
                {
                    continue;
                }

                var properties = new Dictionary<String, Object>();
                foreach(var property in settings.GetType().GetRuntimeProperties())
                {
                    var value = property.GetValue(settings);
                    // String is itself an IEnumerable of chars, so it is excluded here to stay
                    // whole instead of becoming "a;b;c". Any other collection is joined, so a list
                    // holding 1, 2 and 3 becomes "1;2;3".
                    if (value is System.Collections.IEnumerable enumerable && value.GetType() != typeof(String))
                    {
                        var settingsValue = from object obj in enumerable select obj;
                        value = String.Join(";", settingsValue);
                    }
                    
                    properties.Add(property.Name, value?.ToString());
                }
                appSettingsPerKeys.Add(key, properties);
            }
            return appSettingsPerKeys;
        }
    }
}
