namespace MiroNor.Common {
    /// <summary>
    /// Helpers to create <see cref="Maybe{T}"/> values.
    /// </summary>
    public static class Maybe {
        /// <summary>
        /// The type of <see cref="Nothing"/>; converts implicitly to a Maybe of any type without value.
        /// </summary>
        public readonly struct MaybeNothing {
            /// <summary>
            /// This is only display text; the struct has no fields, so every instance is the same.
            /// </summary>
            public override string ToString() => "<no value>";
        }

        /// <summary>
        /// A value that converts implicitly to a Maybe of any type without value.
        /// </summary>
        public static readonly MaybeNothing Nothing = default(MaybeNothing);

        /// <summary>
        /// Creates a Maybe that holds the given value.
        /// </summary>
        public static Maybe<T> Create<T>(T value) => new Maybe<T>(value);

        /// <summary>
        /// Creates a Maybe that holds the given value.
        /// </summary>
        public static Maybe<T> New<T>(T value) => new Maybe<T>(value);
    }
}
