/*
 * Adapts a generic key/value enumerator to the non-generic IDictionaryEnumerator shape. MoveNext,
 * Reset and Dispose are passed straight through, and each read of the current item turns the
 * wrapped pair into a DictionaryEntry or an object.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MiroNor.Common.Collections
{
    internal sealed class DictionaryEnumerator<TKey,TValue> : IDictionaryEnumerator
    {
        private readonly IEnumerator<KeyValuePair<TKey, TValue>> _enumerator;

        public DictionaryEnumerator(IEnumerable<KeyValuePair<TKey, TValue>> enumerable)
        {
            // GetEnumerator is called once here, so every later MoveNext and Reset works on that
            // single enumerator; a null source throws ArgumentNullException.
            _enumerator = enumerable?.GetEnumerator() 
                          ?? throw new ArgumentNullException(nameof(enumerable));
        }

        public DictionaryEnumerator(IEnumerator<KeyValuePair<TKey, TValue>> enumerator)
        {
            _enumerator = enumerator ?? throw new ArgumentNullException(nameof(enumerator));
        }

        public bool MoveNext()
        {
            return _enumerator.MoveNext();
        }

        public void Reset()
        {
            _enumerator.Reset();
        }

        public DictionaryEntry Entry
        {
            get
            {
                // A new DictionaryEntry is built on every read, and Current returns the same thing
                // boxed as object.
                var kvp = _enumerator.Current;
                return new DictionaryEntry(kvp.Key, kvp.Value);
            }
        }

        public object Current => Entry;

        public object Key => _enumerator.Current.Key;

        public object Value => _enumerator.Current.Value;

        public void Dispose()
        {
            _enumerator.Dispose();
        }
    }
}
