namespace MiroNor.Common {
    /// <summary>
    /// An optional value whose type is not known to the caller.
    /// </summary>
    public interface IUntypedMaybe {
        /// <summary>
        /// Whether Value holds a value, for callers that know no type.
        /// </summary>
        bool HasValue { get; }

        /// <summary>
        /// The value as an object.
        /// </summary>
        object Value { get; }
    }
}
