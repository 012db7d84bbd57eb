namespace MiroNor.Common
{
    /// <summary>
    /// An object that wraps a single value.
    /// </summary>
    public interface IValueWrapper
    {
        object Value { get; }
    }

    /// <summary>
    /// An object that wraps a single value of a known type.
    /// </summary>
    public interface IValueWrapper<out T> : IValueWrapper
    {
        /// <summary>
        /// The wrapped value typed as T; hides the object-typed Value.
        /// </summary>
        new T Value { get; }
    }
}
