/*
 * Stores values as JSON text in two SQLite tables: Settings rows keyed by a version-free
 * assembly-qualified type name, and Preferences rows keyed by a caller-chosen string. The public
 * methods block on the asynchronous connection with Result or Wait, except the Delete methods,
 * which return their tasks. Type-keyed rows also carry creation and update times taken from the
 * clock, while key-based rows hold only the key and the JSON. Both tables are created in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.SQLite.Async;
using ISQLiteConnection = MiroNor.Common.SQLite.Async.ISQLiteConnection;
using MiroNor.Common.Timing;
using Newtonsoft.Json;
using SQLite;

namespace MiroNor.Common.Configuration
{
    public sealed class SQLiteDataStore : IDataStore
    {
        private readonly ISQLiteConnection _connection;
        private readonly IClock _clock;

        public SQLiteDataStore([NotNull] ISQLiteConnection connection, [NotNull] IClock clock)
        {
            _connection = connection;
            _clock = clock;
            CreateTablesIfNeed();
        }

        public TValue GetOrDefault<TValue>(Type type, TValue @default = default(TValue))
        {
            ThrowIfIsNull(type);
            var key = GetTypeNameWithAssemblyName(type);
            var settings = _connection.FindAsync<Settings>(key).Result;
            if (settings == null)
            {
                return @default;
            }

            return (TValue) JsonConvert.DeserializeObject(settings.Value, type);
        }

        public TValue GetOrDefault<TValue>(String key, TValue @default = default(TValue))
        {
            ThrowIfKeyIsInvalid(key);
            var settings = _connection.FindAsync<Preferences>(key).Result;
            if (settings == null)
            {
                return @default;
            }

            return JsonConvert.DeserializeObject<TValue>(settings.Value);
        }

        public TValue GetOrAdd<TValue>(Func<TValue> valueFactory)
        {
            ThrowIfIsNull(valueFactory);
            return GetOrAdd(typeof(TValue), valueFactory);
        }

        /// <summary>
        /// On a miss, the factory's value is inserted. entry.Type is overwritten with the key of
        /// the requested type, so a later lookup by that type finds the row even when the factory
        /// returns a derived type, whose own name From would otherwise use.
        /// </summary>
        public TValue GetOrAdd<TValue>(Type type, Func<TValue> valueFactory)
        {
            ThrowIfIsNull(type);
            ThrowIfIsNull(valueFactory);
            var key = GetTypeNameWithAssemblyName(type);
            var settings = _connection.FindAsync<Settings>(key).Result;
            if (settings != null)
            {
                return (TValue) JsonConvert.DeserializeObject(settings.Value, type);
            }

            var value = valueFactory();
            var entry = From(value);
            entry.Type = key;
            _connection.InsertAsync(entry).Wait();
            return value;
        }

        /// <summary>
        /// Key-based counterpart: the factory receives the key, and its result is stored as JSON in
        /// Preferences.
        /// </summary>
        public TValue GetOrAdd<TValue>(String key, Func<String, TValue> valueFactory)
        {
            ThrowIfKeyIsInvalid(key);
            ThrowIfIsNull(valueFactory);
            var prefs = _connection.FindAsync<Preferences>(key).Result;
            if (prefs != null)
            {
                return JsonConvert.DeserializeObject<TValue>(prefs.Value);
            }

            var value = valueFactory(key);
            _connection.InsertAsync(From(key, value)).Wait();
            return value;
        }

        /// <summary>
        /// Iterator: the table is read when enumeration starts, not when GetAll is called. Each row
        /// is restored to the type named in its Type column, which Type.GetType resolves from the
        /// version-free name.
        /// </summary>
        public IEnumerable<TValue> GetAll<TValue>()
        {
            var settings = _connection.AsyncTable<Settings>().ToListAsync().Result;
            foreach (var setting in settings)
            {
                var type = Type.GetType(setting.Type);
                var settingsValue = (TValue) JsonConvert.DeserializeObject(setting.Value, type);
                yield return settingsValue;
            }
        }

        public TValue AddOrUpdate<TValue>(TValue value, Func<TValue, TValue> updateValueFactory)
        {
            ThrowIfIsNull(updateValueFactory);
            return AddOrUpdate(typeof(TValue), value, updateValueFactory);
        }

        /// <summary>
        /// The insert path sets CreatedOn through From and leaves UpdatedOn null. The update path
        /// deserializes the old value, passes it to the factory, and rewrites only Value and
        /// UpdatedOn, so CreatedOn is kept.
        /// </summary>
        public TValue AddOrUpdate<TValue>(Type type, TValue value, Func<TValue, TValue> updateValueFactory)
        {
            ThrowIfIsNull(type);
            ThrowIfIsNull(updateValueFactory);
            var key = GetTypeNameWithAssemblyName(type);
            var settings = _connection.FindAsync<Settings>(key).Result;
            if (settings == null)
            {
                var entry = From(value);
                entry.Type = key;
                _connection.InsertAsync(entry).Wait();
                return value;
            }

            var oldValue = (TValue) JsonConvert.DeserializeObject(settings.Value, type);
            var newValue = updateValueFactory(oldValue);
            settings.Value = JsonConvert.SerializeObject(newValue);
            settings.UpdatedOn = _clock.UtcNow;
            _connection.UpdateAsync(settings).Wait();
            return newValue;
        }

        /// <summary>
        /// Updates by writing a fresh Preferences row with the same key; the row holds only Key and
        /// Value, so nothing else is lost.
        /// </summary>
        public TValue AddOrUpdate<TValue>(String key, TValue value, Func<String, TValue, TValue> updateValueFactory)
        {
            ThrowIfKeyIsInvalid(key);
            ThrowIfIsNull(updateValueFactory);
            var prefs = _connection.FindAsync<Preferences>(key).Result;
            if (prefs == null)
            {
                _connection.InsertAsync(From(key, value)).Wait();
                return value;
            }

            var oldValue = JsonConvert.DeserializeObject<TValue>(prefs.Value);
            var newValue = updateValueFactory(key, oldValue);
            _connection.UpdateAsync(From(key, newValue)).Wait();
            return newValue;
        }

        public async Task DeleteAsync(String key)
        {
            ThrowIfKeyIsInvalid(key);
            await _connection.DeleteAsync<Preferences>(key);
        }

        /// <summary>
        /// Removes only the row stored under TValue's type name.
        /// </summary>
        public async Task DeleteAsync<TValue>()
        {
            var key = GetTypeNameWithAssemblyName(typeof(TValue));
            await _connection.DeleteAsync<Settings>(key);
        }

        /// <summary>
        /// Clears the Settings table only; Preferences rows remain.
        /// </summary>
        public Task DeleteSettingsAsync()
        {
            return _connection.DeleteAllAsync<Settings>();
        }

        #region Internal and private members

        #region Mapping extensions and method implementation

        internal Preferences From<TValue>(String key, TValue value)
        {
            return new Preferences {Key = key, Value = JsonConvert.SerializeObject(value)};
        }

        /// <summary>
        /// Type is filled from the value's runtime type; callers that look up by a declared type
        /// replace it with their own key.
        /// </summary>
        internal Settings From<TValue>(TValue value)
        {
            return new Settings
            {
                Type = GetTypeNameWithAssemblyName(value.GetType()),
                Value = JsonConvert.SerializeObject(value),
                CreatedOn = _clock.UtcNow
            };
        }

        #endregion

        // Remove uneccessary infos (keys) from type Full Name (SettingsAccessor have to be able to load every app settings in any domain).
        internal static String GetTypeNameWithAssemblyName(Type type)
        {
            var name = Regex.Replace(type.AssemblyQualifiedName, ", Version=\\d+.\\d+.\\d+.\\d+", String.Empty);
            name = Regex.Replace(name, ", Culture=\\w+", String.Empty);
            return Regex.Replace(name, ", PublicKeyToken=\\w+", String.Empty);
        }

        #region Argument Validation Functions

        /// <summary>
        /// Whitespace-only keys are rejected as well, still with an ArgumentNullException.
        /// </summary>
        private void ThrowIfKeyIsInvalid(String key)
        {
            if (String.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
        }

        /// <summary>
        /// The reported parameter name is always "value", whichever argument was null.
        /// </summary>
        private void ThrowIfIsNull(Object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
        }

        #endregion

        private void CreateTablesIfNeed()
        {
            // Runs synchronously, so both tables exist before any other method is called on the
            // new instance.
            _connection.CreateTableAsync<Settings>().Wait();
            _connection.CreateTableAsync<Preferences>().Wait();
        }

        /// <summary>
        /// One row of the Settings table per type name, holding the JSON value and its timestamps.
        /// </summary>
        [Table("Settings")]
        internal class Settings
        {
            private DateTime _createdOn;
            private DateTime? _updatedOn;

            /// <summary>
            /// As primary key, the type name allows at most one row per type.
            /// </summary>
            [PrimaryKey, Unique]
            public String Type { get; set; }

            public String Value { get; set; }

            /// <summary>
            /// Both timestamp setters pass the value through EnsureUtc before storing it.
            /// </summary>
            public DateTime CreatedOn
            {
                get => _createdOn;
                set => _createdOn = value.EnsureUtc();
            }

            /// <summary>
            /// Stays null until AddOrUpdate changes an existing row.
            /// </summary>
            public DateTime? UpdatedOn
            {
                get => _updatedOn;
                set => _updatedOn = value.EnsureUtc();
            }
        }

        /// <summary>
        /// One row of the Preferences table, holding just a key and its JSON value.
        /// </summary>
        [Table("Preferences")]
        internal class Preferences
        {
            [PrimaryKey, Unique]
            public String Key { get; set; }

            public String Value { get; set; }
        }
#endregion
    }
}
