namespace MiroNor.Common {
    /// <summary>
    /// Creates key/value pairs with inferred types.
    /// </summary>
    public static class KeyValuePair {
        /// <summary>
        /// Lets callers skip the type arguments, e.g. New("a", 1).
        /// </summary>
        public static System.Collections.Generic.KeyValuePair<TKey, TValue> New<TKey, TValue>(TKey key, TValue value) =>
            new System.Collections.Generic.KeyValuePair<TKey, TValue>(key, value);
    }
}
