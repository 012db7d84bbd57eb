namespace MiroNor.Common.Proxy
{
    /// <summary>
    /// A base for classes that wrap a value.
    /// </summary>
    public abstract class ValueWrapperBase<T> : IValueWrapper<T>
    {
        public abstract T Value { get; }

        /// <summary>
        /// Non-generic view of the same value. Value types are boxed on each read.
        /// </summary>
        object IValueWrapper.Value => Value;
    }
}
