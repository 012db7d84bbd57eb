/*
 * Keeps data in process memory in two separate maps: preferences keyed by non-blank strings in a
 * concurrent dictionary, and settings keyed by type in a type dictionary. Read, add and update
 * methods come in a string-key form for preferences and a type form for settings, and overloads
 * without a type argument use typeof(TValue). The delete methods act at once and return completed
 * tasks; clearing settings leaves preferences untouched.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Collections;

namespace MiroNor.Common.Configuration
{
    public sealed class InMemoryDataStore : IDataStore
    {
        private readonly ConcurrentDictionary<string, object> _preferences;
        private readonly TypeDictionary<object> _settings;

        public InMemoryDataStore()
        {
            _preferences = new ConcurrentDictionary<string, object>();
            _settings = new TypeDictionary<object>();
        }

        public TValue GetOrDefault<TValue>(Type type, TValue @default = default(TValue))
        {
            ThrowIfIsNull(type);

            if (_settings.TryGet(type, out TValue res))
            {
                return res;
            }

            return @default;
        }

        public TValue GetOrDefault<TValue>(string key, TValue @default = default(TValue))
        {
            ThrowIfKeyIsInvalid(key);

            if (_preferences.TryGetValue(key, out var res))
            {
                // A stored value of another type makes this cast throw InvalidCastException rather
                // than return the default.
                return (TValue) res;
            }

            return @default;
        }

        public TValue GetOrAdd<TValue>(Func<TValue> valueFactory)
        {
            ThrowIfIsNull(valueFactory);

            // The key is the static type argument TValue, not the runtime type of the created
            // value.
            return GetOrAdd(typeof(TValue), valueFactory);
        }

        public TValue GetOrAdd<TValue>(Type type, Func<TValue> valueFactory)
        {
            ThrowIfIsNull(type);
            ThrowIfIsNull(valueFactory);

            return (TValue) _settings.GetOrAdd(type, () => (object) valueFactory());
        }

        public TValue GetOrAdd<TValue>(string key, Func<string, TValue> valueFactory)
        {
            ThrowIfKeyIsInvalid(key);
            ThrowIfIsNull(valueFactory);

            // The factory receives the key, not a previous value. Under contention the concurrent
            // dictionary may call it more than once but keeps only one result.
            return (TValue) _preferences.GetOrAdd(key, oldValue => valueFactory(oldValue));
        }

        public IEnumerable<TValue> GetAll<TValue>()
        {
            // Only settings entries whose values are of TValue are returned; preferences are never
            // included.
            return _settings.Values.OfType<TValue>();
        }

        public TValue AddOrUpdate<TValue>(TValue value, Func<TValue, TValue> updateValueFactory)
        {
            return AddOrUpdate(typeof(TValue), value, updateValueFactory);
        }

        public TValue AddOrUpdate<TValue>(Type type, TValue value, Func<TValue, TValue> updateValueFactory)
        {
            ThrowIfIsNull(type);
            ThrowIfIsNull(updateValueFactory);

            return (TValue) _settings.AddOrUpdate(type, value, k => updateValueFactory((TValue) k));
        }

        public TValue AddOrUpdate<TValue>(string key, TValue value, Func<string, TValue, TValue> updateValueFactory)
        {
            ThrowIfKeyIsInvalid(key);
            ThrowIfIsNull(updateValueFactory);

            // When the key is absent, value is stored as given. Otherwise the factory receives the
            // key and the current value cast to TValue, and its result replaces the entry.
            return (TValue) _preferences.AddOrUpdate(key, value, (k, v) => updateValueFactory(k, (TValue) v));
        }

        public Task DeleteAsync(string key)
        {
            ThrowIfKeyIsInvalid(key);

            // A missing key is ignored.
            _preferences.TryRemove(key, out _);

            return Task.CompletedTask;
        }

        public Task DeleteAsync<TValue>()
        {
            _settings.TryRemove(out TValue _);

            return Task.CompletedTask;
        }

        public Task DeleteSettingsAsync()
        {
            // Only the type-keyed settings are cleared; preferences stay.
            _settings.Clear();

            return Task.CompletedTask;
        }

        private void ThrowIfKeyIsInvalid(string key)
        {
            // Empty and whitespace-only keys are rejected too, also with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
        }

        private void ThrowIfIsNull(object value)
        {
            if (value == null)
            {
                // The reported parameter name is always "value", whichever argument was null.
                throw new ArgumentNullException(nameof(value));
            }
        }
    }
}
