/*
 * Concurrent-dictionary set of named options, keyed by name, stored as untyped values and cast
 * back to the requested type on read. Duplicate names never coexist: a later option with the same
 * name replaces the earlier one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Configuration
{
    public class Options : IOptions
    {
        private readonly ConcurrentDictionary<string, IOption<object>> _options = new ConcurrentDictionary<string, IOption<object>>();

        public Options([NotNull] IEnumerable<IOption<object>> options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            foreach (IOption<object> option in options)
            {
                // When the name repeats, the stored entry is rebuilt from the later option's
                // value.
                _options.AddOrUpdate(
                    option.Name,
                    option,
                    (key, old) => new Option<object>(key, option.Value));
            }
        }

        public int Count => _options.Count;

        /// <summary>
        /// Every stored value is cast to TValue, so a single value of another type makes
        /// enumeration throw.
        /// </summary>
        public IEnumerable<IOption<TValue>> GetAll<TValue>() => _options.Values.Select(o => (IOption<TValue>)new Option<TValue>(o.Name, (TValue)o.Value));

        public IMaybe<TValue> TryGet<TValue>(string name)
        {
            ThrowIfInvalid(name);

            if (_options.TryGetValue(name, out IOption<object> option))
            {
                // The cast happens here, so a value of a different type throws rather than
                // returning Nothing.
                return new Maybe<TValue>((TValue)option.Value);
            }

            return Maybe<TValue>.Nothing;
        }

        public void AddOrUpdate<TValue>(IOption<TValue> option, Func<string, TValue> updateFactory)
        {
            ThrowIfIsNull(option);
            ThrowIfIsNull(updateFactory);
            // The factory receives only the name, not the current value, and is called only when
            // the name already exists.
            _options.AddOrUpdate(option.Name, new Option<object>(option.Name, option.Value), (k, curr) => new Option<object>(k, updateFactory(k)));
        }

        public void AddRange<TValue>(IEnumerable<IOption<TValue>> options)
        {
            ThrowIfIsNull(options);
            foreach (IOption<TValue> option in options) this.AddOrUpdate(option, _ => option.Value);
        }

        public void Remove(string name)
        {
            ThrowIfInvalid(name);
            // Removing a name that is absent does nothing.
            _options.TryRemove(name, out _);
        }

        public void Clear() => _options.Clear();

        private void ThrowIfInvalid(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name));
        }

        private void ThrowIfIsNull(object value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
        }
    }
}
