// Stand-in for Android.Content.ISharedPreferences (Mono.Android): named key/value stores kept in memory and, when the
// device names a data folder (AndroidRuntime.DataFolder), written to shared_prefs/<name>.json there on each commit.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;

namespace Android.Content
{
    /// <summary>A named store of preference values.</summary>
    public interface ISharedPreferences : IDisposable
    {
        IDictionary<string, object> All { get; }

        bool Contains(string key);

        string GetString(string key, string defValue);

        bool GetBoolean(string key, bool defValue);

        ISharedPreferencesEditor Edit();
    }

    /// <summary>A set of changes to a preference store, applied by Commit or Apply.</summary>
    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();

        void Apply();
    }

    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly ConcurrentDictionary<string, SharedPreferences> Stores = new ConcurrentDictionary<string, SharedPreferences>();

        private readonly string _name;
        private readonly Dictionary<string, object> _values;

        private SharedPreferences(string name)
        {
            _name = name;
            _values = Load(FilePath(name));
        }

        /// <summary>Forgets the preferences in memory: a new process reads them again from the data folder.</summary>
        public static void Forget() => Stores.Clear();

        public static SharedPreferences Get(string name) => Stores.GetOrAdd(name ?? string.Empty, n => new SharedPreferences(n));

        public IDictionary<string, object> All
        {
            get
            {
                lock (_values) return new Dictionary<string, object>(_values);
            }
        }

        public bool Contains(string key)
        {
            lock (_values) return _values.ContainsKey(key);
        }

        public string GetString(string key, string defValue)
        {
            // A stored value of another type gives defValue here, unlike Android, which throws
            // ClassCastException. GetBoolean below does the same.
            lock (_values) return _values.TryGetValue(key, out var value) && value is string s ? s : defValue;
        }

        public bool GetBoolean(string key, bool defValue)
        {
            lock (_values) return _values.TryGetValue(key, out var value) && value is bool b ? b : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private static string FilePath(string name) =>
            AndroidRuntime.DataFolder == null ? null : Path.Combine(AndroidRuntime.DataFolder, "shared_prefs", name + ".json");

        private static Dictionary<string, object> Load(string path)
        {
            var values = new Dictionary<string, object>();
            if (path == null || !File.Exists(path)) return values;

            using var document = JsonDocument.Parse(File.ReadAllText(path));
            foreach (var property in document.RootElement.EnumerateObject())
            {
                values[property.Name] = property.Value.ValueKind switch
                {
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    _ => property.Value.GetString(),
                };
            }

            return values;
        }

        private void Save()
        {
            var path = FilePath(_name);
            if (path == null) return;

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(_values));
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            private readonly HashSet<string> _removals = new HashSet<string>();

            public Editor(SharedPreferences owner) => _owner = owner;

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key)
            {
                _removals.Add(key);
                return this;
            }

            public bool Commit()
            {
                lock (_owner._values)
                {
                    // Removals are applied before puts whatever the call order, so PutString then
                    // Remove on one key keeps the new value here. Android keeps whichever call
                    // came last for each key and would remove it.
                    foreach (var key in _removals) _owner._values.Remove(key);
                    foreach (var change in _changes.Where(c => c.Value != null)) _owner._values[change.Key] = change.Value;
                    foreach (var key in _changes.Where(c => c.Value == null).Select(c => c.Key)) _owner._values.Remove(key);
                    _owner.Save();
                }

                return true;
            }

            /// <summary>
            /// Apply writes the file at once on the calling thread, unlike Android, which updates
            /// memory at once and writes the file in the background.
            /// </summary>
            public void Apply() => Commit();

            private ISharedPreferencesEditor Put(string key, object value)
            {
                _changes[key] = value;
                return this;
            }
        }
    }
}
