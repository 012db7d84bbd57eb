/*
 * Extension helpers over IDictionary: lookups that return Maybe instead of throwing, copying,
 * equality, formatting and get-or-add. Clone underlies Without, and only the recursive Clone
 * deep-copies nested dictionaries; it tracks instances it has already cloned so that shared and
 * circular references stay shared in the copy. TryGetRecursive and FormatRecursive both descend
 * into values that are themselves dictionaries: the first reads dots in a key as a path, and the
 * second builds dotted prefixes. GetOrAdd hands off to the dictionary's own GetOrAdd for
 * ConcurrentDictionary or LockedDictionary, and otherwise looks the key up and then calls Add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Collections;
using System.Collections.Concurrent;

namespace MiroNor.Common.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// A stored null or default value still counts as found and is wrapped, so Nothing only
        /// means the key is absent.
        /// </summary>
        public static Maybe<TValue> TryGet<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            if (dictionary.TryGetValue(key, out TValue value))
                return new Maybe<TValue>(value);

            return Maybe<TValue>.Nothing;
        }

        public static Maybe<object> TryGetRecursive(this IDictionary<string, object> dictionary, string key)
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            // An exact key match wins before any splitting, so a key literally named "a.b" is
            // found directly.
            if (dictionary.TryGetValue(key, out object value))
                return new Maybe<object>(value);

            // Splits at the first dot only. Example: if "a.b.c" is not found whole, the code tries
            // "a", and if that value is an IDictionary<string, object>, it recurses with "b.c",
            // which again tries the whole key before splitting.
            var keys = key.Split(new[] { '.' }, 2);
            if (keys.Length > 1
                && dictionary.TryGetValue(keys[0], out value)
                && value is IDictionary<string, object> subDict)
            {
                return TryGetRecursive(subDict, keys[1]);
            }

            return Maybe<object>.Nothing;
        }

        public static bool TryRemove<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // Uses the pair overload of Remove, which on Dictionary removes the entry only when
            // the stored value also equals value.
            return dictionary.Remove(new KeyValuePair<TKey, TValue>(key, value));
        }

        public static ReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            return new ReadOnlyDictionary<TKey, TValue>(dictionary);
        }

        // more specific than System.Collections.Generic.CollectionExtensions.AsReadOnly(IDictionary), which would be ambiguous with the one above
        public static ReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            return new ReadOnlyDictionary<TKey, TValue>(dictionary);
        }

        public static Dictionary<TKey, TValue> Clone<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            if (dictionary is Dictionary<TKey, TValue> dict)
            {
                // Passing the source's Comparer keeps lookups in the copy behaving the same, so a
                // case-insensitive string dictionary stays case-insensitive. Other IDictionary
                // types get the default comparer.
                return new Dictionary<TKey, TValue>(dictionary, dict.Comparer);
            }

            return new Dictionary<TKey, TValue>(dictionary);
        }

        public static Dictionary<TKey, TValue> Clone<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, bool recurse)
        {
            // A null comparer makes the new Dictionary use the default comparer.
            IEqualityComparer<TKey> comparer = null;
            if (dictionary is Dictionary<TKey, TValue> dict)
            {
                comparer = dict.Comparer;
            }

            return Clone(dictionary, comparer, recurse);
        }

        public static Dictionary<TKey, TValue> Clone<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer, bool recurse)
        {
            // Clones one level, and when recurse is set, also every value that is itself an
            // IDictionary<TKey, TValue>. Values of other types, including dictionaries with
            // different type arguments, are copied by reference.
            Dictionary<TKey, TValue> SafeClone(IDictionary<TKey, TValue> toClone, IDictionary<object, Dictionary<TKey, TValue>> instanceCache)
            {
                // early break for circular references to ensure we return exactly the same instance we've previously cloned.
                Dictionary<TKey, TValue> ret = null;
                if (instanceCache != null && instanceCache.TryGetValue(toClone, out ret))
                {
                    return ret;
                }

                ret = new Dictionary<TKey, TValue>(toClone.Count, comparer);
                // The clone is registered before it is filled. A dictionary that contains itself,
                // directly or through its children, therefore resolves to the clone in progress
                // instead of recursing forever, and a sub-dictionary referenced twice is cloned
                // only once.
                instanceCache?.Add(toClone, ret);

                foreach (var kvp in toClone)
                {
                    TValue value = kvp.Value;

                    if (recurse)
                    {
                        if (value is IDictionary<TKey, TValue> innerDict)
                        {
                            // The cast goes through object because the compiler cannot convert
                            // Dictionary<TKey, TValue> to TValue directly.
                            value = (TValue)(object)SafeClone(innerDict, instanceCache);
                        }
                    }

                    ret.Add(kvp.Key, value);
                }

                return ret;
            }

            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            if (!recurse)
            {
                // No cache is needed without recursion, since nested dictionaries are never
                // visited.
                return SafeClone(dictionary, null);
            }

            return SafeClone(dictionary, new Dictionary<object, Dictionary<TKey, TValue>>());
        }

        public static Dictionary<TKey, TValue> Without<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, params TKey[] keys)
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            if (keys == null)
                throw new ArgumentNullException(nameof(keys));

            // Keys that are not present are ignored. The source stays unchanged, and the copy
            // keeps a Dictionary source's comparer.
            var clone = dictionary.Clone();
            foreach (var key in keys)
            {
                clone.Remove(key);
            }

            return clone;
        }

        public static IDictionary<TKey, TValue> Override<TKey, TValue>(this IDictionary<TKey, TValue> parent, IDictionary<TKey, TValue> overrides)
        {
            // The parent is passed first and the overrides second.
            return new InheritDictionary<TKey, TValue>(parent, overrides);
        }

        public static bool IsEqualTo<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> other)
        {
            if (ReferenceEquals(dictionary, other)) return true;
            if (dictionary == null || other == null) return false;
            if (dictionary.Count != other.Count) return false;

            // Each key of this dictionary is looked up with other's own ContainsKey, and values
            // are compared with object.Equals. Nested Dictionary values therefore match only when
            // they are the same instance, not when their contents are equal.
            return dictionary.Keys.All(key => other.ContainsKey(key) && object.Equals(dictionary[key], other[key]));
        }

        public static bool TryDo<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Action<TValue> action)
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            if (!dictionary.TryGetValue(key, out TValue value))
                return false;

            // The action runs only when the key exists. Any exception it throws propagates to the
            // caller.
            action.Invoke(value);
            return true;
        }

        public static string Format<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, string kvpFormat, string separator = "")
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            if (kvpFormat == null)
                throw new ArgumentNullException(nameof(kvpFormat));

            return string.Join(separator, dictionary.Select(kvp => kvp.Format(kvpFormat)));
        }

        public static string FormatRecursive<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, string kvpFormat, string separator = "")
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            if (kvpFormat == null)
                throw new ArgumentNullException(nameof(kvpFormat));

            // When a value is a dictionary of the same type, "{0}" in the format is rewritten to
            // key + ".{0}", giving nested keys a dotted path prefix. Example: with format
            // "{0}={1}" and key "a" holding {b: 1}, the code recurses with "a.{0}={1}", and a
            // deeper level would use "a.b.{0}={1}". Each nested result joins the outer list as a
            // single item.
            return string.Join(separator, dictionary.Select(kvp =>
                kvp.Value is IDictionary<TKey, TValue> subDict ? subDict.FormatRecursive(kvpFormat.Replace("{0}", kvp.Key + ".{0}"), separator) : kvp.Format(kvpFormat)));
        }

		// Mirrors ConcurrentDictionary.GetOrAdd(TKey, Func<TKey, TValue>) to give non-thread safer dictionaries a pendant.
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> valueFactory)
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            if (key == null)
                throw new ArgumentNullException(nameof(key));

            if (valueFactory == null)
                throw new ArgumentNullException(nameof(valueFactory));


            // These two types do the lookup and the add themselves, so the lookup-then-Add path
            // below is skipped for them.
            if (dictionary is ConcurrentDictionary<TKey, TValue> concurrentDictionary)
            {
                return concurrentDictionary.GetOrAdd(key, valueFactory);
            }

            if (dictionary is LockedDictionary<TKey, TValue> lockedDictionary)
            {
                return lockedDictionary.GetOrAdd(key, valueFactory);
            }

            if (!dictionary.TryGetValue(key, out var value))
            {
                // The factory runs only when the key is missing.
                value = valueFactory(key);
                dictionary.Add(key, value);
            }

            return value;
        }

		public static TValue GetOrAddNew<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            // A new TValue is created only for a missing key. An existing value is returned as it
            // is.
            return dictionary.GetOrAdd(key, _ => new TValue());
        }
    }
}
