// Stand-in for Android.OS.Bundle (Mono.Android): a map of named values carried by intents.
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>A map from string keys to values.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle() { }

        public Bundle(Bundle other)
        {
            // Passing null gives an empty bundle in this stub, unlike Android, where copying from
            // a null bundle throws NullPointerException.
            if (other != null) PutAll(other);
        }

        public bool IsEmpty => _values.Count == 0;

        public void PutString(string key, string value) => _values[key] = value;

        public void PutInt(string key, int value) => _values[key] = value;

        public string GetString(string key) => GetString(key, null);

        public string GetString(string key, string defaultValue) => _values.TryGetValue(key, out var value) && value is string s ? s : defaultValue;

        public int GetInt(string key) => GetInt(key, 0);

        public int GetInt(string key, int defaultValue) => _values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;

        public void PutAll(Bundle other)
        {
            foreach (var pair in other._values) _values[pair.Key] = pair.Value;
        }

        internal void Put(string key, object value) => _values[key] = value;

        internal object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public override string ToString() => "Bundle[" + string.Join(", ", _values) + "]";
    }
}
