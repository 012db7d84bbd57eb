/*
 * An immutable box around one value, with a static New helper and implicit conversions in both
 * directions. A null wrapper reference can mean "not set" even when T itself is null or a default
 * struct, which is how Future<T> and WriteOnce<T> use it.
 */
namespace MiroNor.Common
{
    public static class Wrapper
    {
        public static Wrapper<T> New<T>(T value)
        {
            return new Wrapper<T>(value);
        }
    }

    public sealed class Wrapper<T> : IValueWrapper<T>
    {
        private readonly T _value;

        public Wrapper(T value)
        {
            _value = value;
        }

        public T Value { get { return _value; } }

        object IValueWrapper.Value { get { return Value; } }

        // Evil, but sometimes worth it...
        [System.CLSCompliant(false)]
        public static implicit operator T(Wrapper<T> wrapper)
        {
            return wrapper.Value;
        }

        // Evil implicit conversion back
        [System.CLSCompliant(false)]
        public static implicit operator Wrapper<T>(T value)
        {
            return new Wrapper<T>(value);
        }
    }
}
