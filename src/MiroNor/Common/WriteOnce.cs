/*
 * A holder that accepts a value only once. TrySet swaps a new Wrapper into the field only while it
 * is null, and the Value setter throws when that fails. Reads go through the wrapper, so a stored
 * null or default still counts as written. Value throws before any write, while TryGet and
 * HasValue report that case instead.
 */
using System;

namespace MiroNor.Common
{
    public static class WriteOnce
    {
        public static WriteOnce<T> New<T>(T value)
        {
            return new WriteOnce<T>(value);
        }
    }

    public sealed class WriteOnce<T> : IValueWrapper<T>
    {
        private Wrapper<T> _value;

        public WriteOnce() { }

        public WriteOnce(T value)
        {
            // The implicit conversion wraps the value here, so even a null T marks the holder as
            // written.
            _value = value;
        }

        /// <summary>
        /// Has a value been written-once already? 
        /// </summary>
        public bool HasValue { get { return Volatile.Read(ref _value) != null; } }

        public T Value
        {
            get
            {
                var value = Volatile.Read(ref _value);
                if (value == null)
                    throw new InvalidOperationException("Value has not been set yet.");

                return value;
            }
            set
            {
                if(!TrySet(value))
                    throw new InvalidOperationException("Value has already been set.");
            }
        }

        public bool TryGet(out T value)
        {
            var wrapper = Volatile.Read(ref _value);
            if (wrapper == null)
            {
                value = default(T);
                return false;
            }
            value = wrapper.Value;
            return true;
        }

        public bool TrySet(T value)
        {
            return Volatile.CompareReplace(ref _value, value, default(Wrapper<T>));
        }

        [System.CLSCompliant(false)]
        public static implicit operator T(WriteOnce<T> writeOnce) { return writeOnce.Value; }

        object IValueWrapper.Value { get { return Value; } }
    }
}
