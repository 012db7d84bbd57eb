/*
 * Wraps a dictionary of named groups, each a string-to-object map, and implements IDictionary by
 * forwarding every member to the wrapped instance. All members are explicit interface
 * implementations, so a SettingsData variable exposes none of them, and callers use it through
 * IDictionary or foreach. The CollectionDataContract and KnownType attributes make it serialize as
 * a collection whose values may include MultiLingualText.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MiroNor.Common.Annotations;
using MiroNor.Common.Text;

namespace MiroNor.Configuration.API.Common.Settings
{
    /// <summary>
    /// Variation of <b>IDictionary&lt;string, IDictionary&lt;string, object&gt;&gt;</b>
    /// </summary>
    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(MultiLingualText))]
    public class SettingsData : IDictionary<string, IDictionary<string, object>>
    {
        /// <summary>
        /// Shared, not copied: the dictionary passed to the constructor is the one read and
        /// written, so changes through either reference show in both.
        /// </summary>
        private readonly IDictionary<string, IDictionary<string, object>> _settings;

        /// <summary>
        /// Starts with an empty Dictionary that uses the default ordinal, case-sensitive string
        /// comparer.
        /// </summary>
        public SettingsData()
            : this(new Dictionary<string, IDictionary<string, object>>())
        {
        }

        /// <summary>
        /// A null argument throws ArgumentNullException here, so _settings is never null afterward.
        /// </summary>
        public SettingsData([NotNull] IDictionary<string, IDictionary<string, object>> settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        IEnumerator<KeyValuePair<string, IDictionary<string, object>>> IEnumerable<KeyValuePair<string, IDictionary<string, object>>>.GetEnumerator()
        {
            return _settings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Routes the non-generic enumerator through the generic explicit implementation by
            // casting this, so both enumerate the same pairs.
            return ((IEnumerable<KeyValuePair<string, IDictionary<string, object>>>)this).GetEnumerator();
        }

        void ICollection<KeyValuePair<string, IDictionary<string, object>>>.Add(KeyValuePair<string, IDictionary<string, object>> item)
        {
            _settings.Add(item);
        }

        void ICollection<KeyValuePair<string, IDictionary<string, object>>>.Clear()
        {
            _settings.Clear();
        }

        bool ICollection<KeyValuePair<string, IDictionary<string, object>>>.Contains(KeyValuePair<string, IDictionary<string, object>> item)
        {
            return _settings.Contains(item);
        }

        void ICollection<KeyValuePair<string, IDictionary<string, object>>>.CopyTo(KeyValuePair<string, IDictionary<string, object>>[] array, int arrayIndex)
        {
            _settings.CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<string, IDictionary<string, object>>>.Remove(KeyValuePair<string, IDictionary<string, object>> item)
        {
            return _settings.Remove(item);
        }

        int ICollection<KeyValuePair<string, IDictionary<string, object>>>.Count => _settings.Count;

        /// <summary>
        /// Reports the wrapped dictionary's flag, so a read-only source makes this read-only too.
        /// </summary>
        bool ICollection<KeyValuePair<string, IDictionary<string, object>>>.IsReadOnly => _settings.IsReadOnly;

        bool IDictionary<string, IDictionary<string, object>>.ContainsKey(string key)
        {
            return _settings.ContainsKey(key);
        }

        void IDictionary<string, IDictionary<string, object>>.Add(string key, IDictionary<string, object> value)
        {
            _settings.Add(key, value);
        }

        bool IDictionary<string, IDictionary<string, object>>.Remove(string key)
        {
            return _settings.Remove(key);
        }

        bool IDictionary<string, IDictionary<string, object>>.TryGetValue(string key, out IDictionary<string, object> value)
        {
            return _settings.TryGetValue(key, out value);
        }

        /// <summary>
        /// Follows the wrapped dictionary's rules. With the default Dictionary, a get on a missing
        /// key throws KeyNotFoundException, while a set adds or replaces the entry.
        /// </summary>
        IDictionary<string, object> IDictionary<string, IDictionary<string, object>>.this[string key]
        {
            get => _settings[key];
            set => _settings[key] = value;
        }

        ICollection<string> IDictionary<string, IDictionary<string, object>>.Keys => _settings.Keys;

        ICollection<IDictionary<string, object>> IDictionary<string, IDictionary<string, object>>.Values => _settings.Values;
    }
}
