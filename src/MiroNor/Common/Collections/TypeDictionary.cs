/*
 * Maps a Type to a value in a ConcurrentDictionary, so every member may be called from several
 * threads. The generic overloads use the compile-time typeof(T) as the key and cast the stored
 * TValue back to T; the Type-taking overloads do the actual work. So Set<Base>(derivedInstance)
 * files the value under Base, not under its runtime type. A value stored through a Type overload
 * under typeof(T) that is not a T makes the generic readers throw InvalidCastException.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Collections
{
    public sealed class TypeDictionary<TValue> : IEnumerable<KeyValuePair<Type, TValue>>
    {
        /// <summary>
        /// Keyed by Type instances, compared by reference equality of the runtime type objects.
        /// </summary>
        private readonly ConcurrentDictionary<Type, TValue> _dict;
        
        public TypeDictionary()
        {
            _dict = new ConcurrentDictionary<Type, TValue>();
        }

        public TypeDictionary(IEnumerable<KeyValuePair<Type, TValue>> values)
        {
            _dict = values.ToConcurrentDictionary();
        }
        
        public int Count => _dict.Count;

        public bool Contains<T>() where T : TValue
        {
            return Contains(typeof(T));
        }
        
        public bool Contains(Type type)
        {
            return _dict.ContainsKey(type);
        }
        
        public T Get<T>() where T : TValue
        {
            // A missing type makes the ConcurrentDictionary indexer throw KeyNotFoundException.
            return (T)Get(typeof(T));
        }
        
        public TValue Get(Type type)
        {
            return _dict[type];
        }
        
        public bool TryGet<T>(out T value) where T : TValue =>
            this.TryGet(typeof(T), out value);
        
        public bool TryGet<TRet>(Type type, out TRet value) where TRet : TValue
        {
            if (_dict.TryGetValue(type, out var result))
            {
                value = (TRet)result;
                return true;
            }

            // A miss leaves the out value at default, null for reference types.
            value = default(TRet);
            return false;
        }

        public Maybe<T> TryGet<T>() where T : TValue => 
            this.TryGet<T>(typeof(T));

        public Maybe<TRet> TryGet<TRet>(Type type) where TRet : TValue
        {
            if (_dict.TryGetValue(type, out var result))
            {
                // The cast value converts implicitly to Maybe<TRet>; a miss returns Nothing
                // instead.
                return (TRet)result;
            }

            return Maybe<TRet>.Nothing;
        }

        /// <summary>
        /// Overwrites any existing entry, whereas Add leaves an existing entry untouched and
        /// returns false.
        /// </summary>
        public void Set<T>(T value) where T : TValue
        {
            Set(typeof(T), value);
        }
        
        public void Set(Type type, TValue value)
        {
            _dict[type] = value;
        }

        public bool Add<T>(T value) where T : TValue
        {
            return Add(typeof(T), value);
        }

        public bool Add(Type type, TValue value)
        {
            return _dict.TryAdd(type, value);
        }
        
        public T GetOrAdd<T>(Func<T> valueFactory) where T : TValue
        {
            // The factory is wrapped so its T result can be stored as TValue.
            return (T)GetOrAdd(typeof(T), () => valueFactory());
        }

        public TValue GetOrAdd(Type type, Func<TValue> valueFactory)
        {
            if (valueFactory == null)
            {
                throw new ArgumentNullException(nameof(valueFactory));
            }

            // Under contention ConcurrentDictionary may run the factory more than once, though
            // only one result is stored and returned to every caller.
            return _dict.GetOrAdd(type, _ => valueFactory());
        }
        
        public T GetOrAdd<T>() where T : TValue, new()
        {
            // Requires T to have a parameterless constructor; a new instance is created only when
            // no entry exists yet, with the same possible repeat under contention.
            return (T)_dict.GetOrAdd(typeof(T), _ => new T());
        }
        
        public bool TryUpdate<T>(T newValue, T comparisonValue) where T : TValue
        {
            return TryUpdate(typeof(T), newValue, comparisonValue);
        }

        /// <summary>
        /// Replaces the value only if the current one equals comparisonValue by the default
        /// comparer; otherwise returns false and changes nothing.
        /// </summary>
        public bool TryUpdate(Type type, TValue newValue, TValue comparisonValue)
        {
            return _dict.TryUpdate(type, newValue, comparisonValue);
        }

        public T AddOrUpdate<T>(T addValue, Func<T, T> updateValueFactory) where T : TValue
        {
            // Example on a TypeDictionary<object>: AddOrUpdate(1, n => n + 1) stores and returns 1
            // under typeof(int), and a second call stores and returns 2.
            return (T)AddOrUpdate(typeof(T), addValue, oldValue => updateValueFactory((T)oldValue));
        }

        public TValue AddOrUpdate(Type type, TValue addValue, Func<TValue, TValue> updateValueFactory)
        {
            if (updateValueFactory == null)
            {
                throw new ArgumentNullException(nameof(updateValueFactory));
            }

            // The update factory may run several times when threads race on the same key.
            return _dict.AddOrUpdate(type, addValue, (_, oldValue) => updateValueFactory(oldValue));
        }

        public bool TryRemove<T>(out T value) where T : TValue
        {
            if (TryRemove(typeof(T), out var result))
            {
                value = (T)result;
                return true;
            }

            value = default(T);
            return false;
        }
        
        public bool TryRemove(Type type, out TValue value)
        {
            return _dict.TryRemove(type, out value);
        }

        public bool Remove<T>(T value) where T : TValue
        {
            return Remove(typeof(T), value);
        }

        public bool Remove(Type type, TValue value)
        {
            return _dict.TryRemove(type, value);
        }

        public void Clear()
        {
            _dict.Clear();
        }

        /// <summary>
        /// ConcurrentDictionary returns Keys and Values as snapshot copies taken when the property
        /// is read.
        /// </summary>
        public IEnumerable<Type> Types => _dict.Keys;
        public IEnumerable<TValue> Values => _dict.Values;

        public IEnumerator<KeyValuePair<Type, TValue>> GetEnumerator()
        {
            // The enumerator takes no lock and is not a snapshot, so writes made during
            // enumeration may or may not be seen.
            return _dict.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
