using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common {




    /// <summary>
    /// Because this is a struct, default(Maybe&lt;T&gt;) has _hasValue false and so equals Nothing;
    /// no constructor call is needed to get an empty instance.
    /// </summary>
    public readonly struct Maybe<T> : IMaybe<T>, IUntypedMaybe, IEquatable<T>, IEquatable<Maybe<T>> {
        public static readonly Maybe<T> Nothing = new Maybe<T>();

        readonly bool _hasValue;
        [CanBeNull]
        private readonly T _value;

        /// <summary>
        /// Having a value is tracked apart from the value itself, so new Maybe&lt;string&gt;(null)
        /// has a value and differs from Nothing. The implicit conversion from T takes this same
        /// path.
        /// </summary>
        public Maybe(T value) {
            _value = value;
            _hasValue = true;
        }
        /// <summary>
        /// When the delegate returns false, whatever it wrote to the out parameter is discarded and
        /// Nothing is returned.
        /// </summary>
        public static Maybe<T> Try<TArg>([NotNull, InstantHandle] TryDelegate<TArg, T> tryDelegate, TArg arg) {
            T result;
            return tryDelegate(arg, out result) ? new Maybe<T>(result) : Nothing;
        }

        /// <summary>
        /// Returns the value of of the Maybe, throwing an InvalidOperationException if it has no value.
        /// </summary>
        public T Value => _hasValue ? _value : throw new InvalidOperationException("This maybe has no value.");
        

        /// <summary>
        /// Gets whether the Maybe contains a value.
        /// </summary>
        public bool HasValue => _hasValue;


        /// <summary>
        /// The untyped view boxes the value and throws the same InvalidOperationException when the
        /// Maybe is empty.
        /// </summary>
        object IUntypedMaybe.Value => Value;


        /// <summary>
        /// This never throws. An empty Maybe returns default(T) because _value is never assigned,
        /// so a held default(T) cannot be told apart from Nothing here.
        /// </summary>
        public T GetValueOrDefault() => _value;

        public Maybe<TResult> Cast<TResult>() {
            // The type pattern fails on null, so a Maybe holding null casts to Nothing. It also
            // performs no numeric conversion: a Maybe<int> holding 5 cast to long gives Nothing.
            if (_hasValue && _value is TResult result) {
                return new Maybe<TResult>(result);
            }
            return Maybe<TResult>.Nothing;
        }

        public Maybe<T> Do([NotNull, InstantHandle] Action<T> action) {
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }

            if (_hasValue) {
                action(_value);
            }

            // This returns a copy of the struct, which is fine because the fields are readonly.
            return this;
        }

        public Maybe<TResult> Select<TResult>([NotNull, InstantHandle] Func<T, TResult> selector) {
            if (selector == null) {
                throw new ArgumentNullException(nameof(selector));
            }

            return _hasValue ? new Maybe<TResult>(selector(_value)) : Maybe<TResult>.Nothing;
        }
        
        public Maybe<TResult> Select<TResult>([NotNull, InstantHandle] Func<T, Maybe<TResult>> selector) {
            if (selector == null) {
                throw new ArgumentNullException(nameof(selector));
            }

            // The selector's Maybe is returned as is, so an empty result from the selector stays
            // empty.
            return _hasValue ? selector(_value) : Maybe<TResult>.Nothing;
        }

        public Maybe<TResult> Select<TResult>([NotNull, InstantHandle] TryDelegate<T, TResult> tryDelegate) {
            if (tryDelegate == null) {
                throw new ArgumentNullException(nameof(tryDelegate));
            }

            return _hasValue ? Maybe<TResult>.Try(tryDelegate, _value) : Maybe<TResult>.Nothing;
        }

        public Maybe<TResult> SelectMany<TTemp, TResult>([NotNull, InstantHandle] Func<T, Maybe<TTemp>> tempSelector,
                                                         [NotNull, InstantHandle] Func<T, TTemp, TResult> resultSelector) {
            if (tempSelector == null) {
                throw new ArgumentNullException(nameof(tempSelector));
            }
            if (resultSelector == null) {
                throw new ArgumentNullException(nameof(resultSelector));
            }

            if (!_hasValue) {
                return Maybe<TResult>.Nothing;
            }

            var tempMaybe = tempSelector(_value);
            // Both steps must have a value. resultSelector runs only when tempSelector returned a
            // value, and it receives both the original and the intermediate value.
            return tempMaybe._hasValue ? new Maybe<TResult>(resultSelector(_value, tempMaybe._value)) : Maybe<TResult>.Nothing;
        }
        



        IMaybe<TResult> IMaybe<T>.Cast<TResult>() => Cast<TResult>();
        IMaybe<TResult> IMaybe<T>.Select<TResult>(Func<T, TResult> selector) => Select(selector);


        public Maybe<T> Where([NotNull, InstantHandle] Func<T, bool> predicate) {
            if (predicate == null) {
                throw new ArgumentNullException(nameof(predicate));
            }

            // The predicate runs only when a value is present, so it never sees an empty Maybe's
            // default(T).
            return _hasValue && predicate(_value) ? this : Maybe<T>.Nothing;
        }

        IMaybe<T> IMaybe<T>.Where(Func<T, bool> predicate) => Where(predicate);
        
        /// <summary>
        /// Returns the current value of the Maybe, or the alternative argumentn if there is none.
        /// </summary>
        public T OrElse(T alternative) => _hasValue ? _value : alternative;

        /// <summary>
        /// Invokes a given method action if the Maybe has no value.
        /// </summary>
        public Maybe<T> OrElse([NotNull, InstantHandle] Action action) {
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }

            if (!_hasValue) {
                action();
            }
            return this;
        }

        /// <summary>
        /// Invokes a given function and returns the result if the Maybe has no value.
        /// </summary>
        public T OrElse([NotNull, InstantHandle] Func<T> action) {
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }

            return _hasValue ? _value : action();
        }

        /// <summary>
        /// Invokes a given function and returns the result if the Maybe has no value.
        /// </summary>
        public Maybe<T> OrElse([NotNull, InstantHandle] Func<Maybe<T>> action) {
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }

            return _hasValue ? this : action();
        }

        /// <summary>
        /// Invokes the given method and return the result if the Maybe has no value.
        /// </summary>
        public Maybe<T> OrElse<TArg>([NotNull, InstantHandle] TryDelegate<TArg, T> tryDelegate, TArg arg) {
            if (tryDelegate == null) {
                throw new ArgumentNullException(nameof(tryDelegate));
            }

            return _hasValue ? this : Try(tryDelegate, arg);
        }

        /// <summary>
        /// Determines whether the Maybe has a value that is equal to the given value.
        /// </summary>
        public bool Equals(T value) => _hasValue && Equals(_value, value);

        /// <summary>
        /// Determines whether the current Maybe instance is equal to the given one.
        /// </summary>
        public bool Equals(Maybe<T> maybe) => _hasValue ? maybe._hasValue && Equals(_value, maybe._value) : !maybe._hasValue;

        /// <summary>
        /// Determines whether the Maybe has no value.
        /// </summary>
        public bool Equals(Maybe.MaybeNothing nothing) => !_hasValue;

        /// <summary>
        /// Determines whether the given object instance is equal to the current one.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is Maybe<T> maybe) {
                return Equals(maybe);
            }

            if (obj is Maybe.MaybeNothing) {
                return !_hasValue;
            }

            // A raw object compares against the held value. A Maybe holding null is therefore
            // equal to a null obj, while Nothing is not.
            return _hasValue && Equals(_value, obj);
        }

        /// <summary>
        /// Gets the hash code of the Maybe's value, or zero if the Maybe has no value.
        /// </summary>
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;

        /// <summary>
        /// Returns the string representation of the Maybe's value, or "&lt;no value&gt;" if the Maybe has no value.
        /// </summary>
        public override string ToString() {
            if (!_hasValue) {
                return "<no value>";
            }

            // A held null prints as an empty string, which keeps it distinct from the "<no value>"
            // of Nothing.
            return _value?.ToString() ?? "";
        }

        /// <summary>
        /// Determines whether the two Maybe instances have equal values.
        /// </summary>
        public static bool operator ==(Maybe<T> m1, Maybe<T> m2) => m1.Equals(m2);

        /// <summary>
        /// Determines whether the two Maybe instances have different values.
        /// </summary>
        public static bool operator !=(Maybe<T> m1, Maybe<T> m2) => !m1.Equals(m2);

        /// <summary>
        /// Determines whether the Maybe has a value that is equal to the given one.
        /// </summary>
        public static bool operator ==(Maybe<T> maybe, T value) => maybe.Equals(value);

        /// <summary>
        /// Determines whether the Maybe has a value that is different from the given one.
        /// </summary>
        public static bool operator !=(Maybe<T> maybe, T value) => !maybe.Equals(value);

        /// <summary>
        /// Determines whether the Maybe has a value that is equal to the given one.
        /// </summary>
        public static bool operator ==(T value, Maybe<T> maybe) => maybe.Equals(value);

        /// <summary>
        /// Determines whether the Maybe has a value that is different from the given one.
        /// </summary>
        public static bool operator !=(T value, Maybe<T> maybe) => !maybe.Equals(value);

        /// <summary>
        /// Determines whether the Maybe has no value.
        /// </summary>
        public static bool operator ==(Maybe<T> maybe, Maybe.MaybeNothing nothing) => !maybe._hasValue;

        /// <summary>
        /// Determines whether the Maybe has a value.
        /// </summary>
        public static bool operator !=(Maybe<T> maybe, Maybe.MaybeNothing nothing) => maybe._hasValue;

        /// <summary>
        /// Determines whether the Maybe has no value.
        /// </summary>
        public static bool operator ==(Maybe.MaybeNothing nothing, Maybe<T> maybe) => !maybe._hasValue;

        /// <summary>
        /// Determines whether the Maybe has a value.
        /// </summary>
        public static bool operator !=(Maybe.MaybeNothing nothing, Maybe<T> maybe) => maybe._hasValue;


        /// <summary>
        /// Implicitly converts the Maybe instance to the contained value type, or throws an InvalidOperationException if the Maybe has no value.
        /// </summary>
        public static implicit operator T(Maybe<T> maybe) => maybe.Value;
                
        /// <summary>
        /// Determines whether the Maybe has a value.
        /// </summary>
        public static implicit operator bool(Maybe<T> maybe) => maybe._hasValue;
                
        /// <summary>
        /// Implicitly creates a new Maybe instance of the given value.
        /// </summary>
        public static implicit operator Maybe<T>(T value) => new Maybe<T>(value);
                
        /// <summary>
        /// Implicitly creates a Maybe instance without value.
        /// </summary>
        public static implicit operator Maybe<T>(Maybe.MaybeNothing nothing) => Nothing;

        /// <summary>
        /// With operator | defined, operators true and false make a || b valid. It returns a
        /// without evaluating b when a has a value, and otherwise returns a | b.
        /// </summary>
        public static bool operator true(Maybe<T> maybe) => maybe._hasValue;

        public static bool operator false(Maybe<T> maybe) => !maybe._hasValue;

        /// <summary>
        /// Combines or operator, returns the second value if the first one has no value.
        /// </summary>
        public static Maybe<T> operator |(Maybe<T> primary, Maybe<T> secondary) => primary._hasValue ? primary : secondary;
    }
}
