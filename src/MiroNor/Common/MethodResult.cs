using System;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common {
    /// <summary>
    /// This structure represents a result from the execution of a method.
    /// It may contain a return value if no error has occurred, and it also
    /// contains information about any error that may have occured; only one
    /// these may have a value, and an InvalidOperationException is thrown if
    /// an attempt is made to get either property if the result instance did
    /// not contain the corresponding value during construction.
    /// There are some methods that allow changing the value in the instance,
    /// but the internal value is never changed.
    /// For example, if the result instance holds an exception, it will
    /// always hold that exception.
    /// </summary>
    public struct MethodResult : IMethodResult, IEquatable<MethodResult>, IEquatable<Exception> {
        /// <summary>
        /// default(MethodResult) has a null error and is therefore a success. Void is that same
        /// value.
        /// </summary>
        public static readonly MethodResult Void = default(MethodResult);

        [CanBeNull]
        private readonly Exception _error;

        /// <summary>
        /// Constructs a new MethodResult instance that will contain the given exception.
        /// </summary>
        public MethodResult([NotNull] Exception error) => _error = error ?? throw new ArgumentNullException(nameof(error));

        /// <summary>
        /// This lets the compiler infer T from the argument. A null value is still a success.
        /// </summary>
        public static MethodResult<T> Value<T>([CanBeNull] T value) => new MethodResult<T>(value);

        /// <summary>
        /// Constructs a new MethodResult with a value, but it ensures that the value is not null, otherwise it will be initialized to hold a NullReferenceException.
        /// This is used by ChannelEndpoint methods that are generated for calling methods through remote calls.
        /// </summary>
        public static MethodResult<T> NotNull<T>([CanBeNull] T value) where T : class {
            if (value == null) {
                // Here a null becomes an error result instead of a success holding null, so
                // callers reading Value get the exception rather than null.
                return new MethodResult<T>(new NullReferenceException("A null value was provided to MethodResult.NotNull"));
            }

            return new MethodResult<T>(value);
        }

        /// <summary>
        /// Constructs a new MethodResult with a value, but it ensures that the value is not null, otherwise it will be initialized to hold a NullReferenceException.
        /// This is used by ChannelEndpoint methods that are generated for calling methods through remote calls.
        /// </summary>
        public static MethodResult<T> NotNull<T>([CanBeNull] T? value) where T : struct {
            if (!value.HasValue) {
                return new MethodResult<T>(new NullReferenceException("A null value was provided to MethodResult.NotNull"));
            }

            // HasValue was checked just above, so GetValueOrDefault returns the real value.
            return new MethodResult<T>(value.GetValueOrDefault());
        }

        /// <summary>
        /// Constructs a new MethodResult instance that will contain the given exception.
        /// </summary>
        public static MethodResult Failure([NotNull] Exception error) => new MethodResult(error);

        /// <summary>
        /// Constructs a new MethodResult instance that will contain the given exception.
        /// </summary>
        public static MethodResult<T> Failure<T>([NotNull] Exception error) => new MethodResult<T>(error);
        
        /// <summary>
        /// Gets whether the MethodResult contains an exception or not.
        /// </summary>
        public bool IsSuccess => _error == null;

        /// <summary>
        /// Gets the exception held by the MethodResult instance.
        /// </summary>
        public Exception Error => _error == null ? throw new InvalidOperationException("This method result has no exception.") : _error;

        /// <summary>
        /// If the MethodResult instance has no exception, the given action is invoked.
        /// </summary>
        public MethodResult Do([NotNull, InstantHandle] Action action) {
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }
            
            if (IsSuccess) {
                action();
            }

            return this;
        }

        /// <summary>
        /// If the MethodResult instance has no exception, it returns a new MethodResult
        /// instance wrending the return value of the giveen selector function. Otherwise,
        /// a new MethodResult instance which contains this instance's error value is returned.
        /// </summary>
        public MethodResult<T> Select<T>([NotNull, InstantHandle] Func<T> selector) {
            if (selector == null) {
                throw new ArgumentNullException(nameof(selector));
            }

            // The selector runs only on success. On failure the same Exception instance moves into
            // the typed result.
            return _error == null ? new MethodResult<T>(selector()) : new MethodResult<T>(_error);
        }
        
        /// <summary>
        /// If the MethodResult instance has no exception, it returns the MethodResult
        /// instance wrending the return value of the giveen selector function. Otherwise,
        /// a new MethodResult instance which contains this instance's error value is returned.
        /// </summary>
        public MethodResult<T> Select<T>([NotNull, InstantHandle] Func<MethodResult<T>> selector) {
            if (selector == null) {
                throw new ArgumentNullException(nameof(selector));
            }

            // The selector's own result is returned unchanged, so it may itself be a failure.
            return _error == null ? selector() : new MethodResult<T>(_error);
        }

        /// <summary>
        /// Implicitly upgrades the MethodResult to a MethodResult, and return the resulted instance, with the new value
        /// if this instance does not hold any errors, and with this instance's error value otherwise.
        /// </summary>
        public MethodResult<T> Select<T>([CanBeNull] T value) => _error == null ? new MethodResult<T>(value) : new MethodResult<T>(_error);
        


        /// <summary>
        /// Returns wether the exception contained by the given object instance is equal to the one represented by this instance.
        /// </summary>
        public bool Equals([CanBeNull] Exception error) => Equals(_error, error);

        /// <summary>
        /// Returns wether the given MethodResult instance is equal to the one represented by this instance.
        /// </summary>
        public bool Equals(MethodResult result) => Equals(_error, result._error);

        /// <summary>
        /// Returns wether the given object instance is equal to the one represented by this instance.
        /// </summary>
        public override bool Equals([CanBeNull] object obj) => obj is MethodResult result ? Equals(result) : Equals(obj as Exception);

        /// <summary>
        /// Gets the hash code of the contained exception, or zero if there is none.
        /// </summary>
        public override int GetHashCode() => _error?.GetHashCode() ?? 0;

        /// <summary>
        /// Gets the string representation of the contained exception, or a "&lt;success&gt;" if the MethodResult object is successful.
        /// </summary>
        public override string ToString() => _error != null ? _error.ToString() : "<success>";

        /// <summary>
        /// Returns wether the given MethodResult object is equal to the one represented by this instance.
        /// </summary>
        public static bool operator ==(MethodResult r1, MethodResult r2) => r1.Equals(r2);

        /// <summary>
        /// Returns wether the given MethodResult object is different from the one represented by this instance.
        /// </summary>
        public static bool operator !=(MethodResult r1, MethodResult r2) => !r1.Equals(r2);

        /// <summary>
        /// Determines whether the MethodResult contains no exception.
        /// </summary>
        public static implicit operator bool(MethodResult result) => result.IsSuccess;

        /// <summary>
        /// Creates a MethodResult that represents the given error.
        /// </summary>
        public static implicit operator MethodResult([CanBeNull] Exception error) => error == null ? Void : new MethodResult(error);
    }


    /// <summary>
    /// This structure represents a result from the execution of a method.
    /// It may contain a return value if no error has occurred, and it also
    /// contains information about any error that may have occured; only one
    /// these may have a value, and an InvalidOperationException is thrown if
    /// an attempt is made to get either property if the result instance did
    /// not contain the corresponding value during construction.
    /// There are some methods that allow changing the value in the instance,
    /// but the internal value is never changed.
    /// For example, if the result instance holds an exception, it will
    /// always hold that exception.
    /// </summary>
    public struct MethodResult<T> : IMethodResult, IMaybe<T>, IEquatable<T>, IEquatable<MethodResult<T>> {
        /// <summary>
        /// Like any default of this struct, Default is a success whose value is default(T). For
        /// example, default(MethodResult&lt;int&gt;) is a success holding 0, not an error.
        /// </summary>
        public static readonly MethodResult<T> Default = default(MethodResult<T>);

        [CanBeNull]
        private readonly T _value;
        [CanBeNull]
        private readonly Exception _error;

        /// <summary>
        /// Constructs a new MethodResult instance that will contain the given value.
        /// </summary>
        public MethodResult([CanBeNull] T value) {
            // A null value is allowed and still counts as a success.
            _value = value;
            _error = null;
        }

        /// <summary>
        /// Constructs a new MethodResult instance that will contain the given exception.
        /// </summary>
        public MethodResult([NotNull] Exception error) {
            _value = default;
            // A null exception is rejected because a null _error is what marks success; storing
            // one would turn this into a success holding default(T).
            _error = error ?? throw new ArgumentNullException(nameof(error));
        }

        /// <summary>
        /// Gets the value contained by the result instance, or throws an exception if the instance
        /// represents an error, initializing it with the result of <see cref="ExceptionExtensions.PrepForRemoting(System.Exception)"/> called on the instance's error property.
        /// </summary>
        public T Value => _error == null ? _value : throw _error.PrepForRemoting();
        
        /// <summary>
        /// Gets whether the MethodResult contains an exception or not.
        /// </summary>
        public bool IsSuccess => _error == null;

        /// <summary>
        /// Gets the exception held by the MethodResult instance.
        /// </summary>
        public Exception Error => _error == null ? throw new InvalidOperationException("This method result has no exception.") : _error;

        /// <summary>
        /// Gets the value held by this result instance, or the default value for its type if it has no value.
        /// </summary>
        public T GetValueOrDefault() => _value;
        
        /// <summary>
        /// If the MethodResult instance has no exception, the given action is invoked with the instance's value.
        /// </summary>
        public MethodResult<T> Do([NotNull, InstantHandle] Action<T> action) {
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }


            if (_error == null) {
                // The action receives the value even when it is null, because success depends only
                // on the absence of an error.
                action(_value);
            }

            return this;
        }
        
        /// <summary>
        /// If the MethodResult instance has no exception, it returns a new MethodResult
        /// instance wrending the return value of the giveen selector function. Otherwise,
        /// a new MethodResult instance which contains this instance's error value is returned.
        /// </summary>
        public MethodResult<TResult> Select<TResult>([NotNull, InstantHandle] Func<T, TResult> selector) {
            if (selector == null) {
                throw new ArgumentNullException(nameof(selector));
            }

            // The error is carried over as the same Exception instance, so its stack trace and
            // type are kept.
            return _error == null ? new MethodResult<TResult>(selector(_value)) : new MethodResult<TResult>(_error);
        }

        /// <summary>
        /// If the MethodResult instance has no exception, it returns the MethodResult
        /// instance wrending the return value of the giveen selector function. Otherwise,
        /// a new MethodResult instance which contains this instance's error value is returned.
        /// </summary>
        public MethodResult<TResult> Select<TResult>([NotNull, InstantHandle] Func<T, MethodResult<TResult>> selector) {
            if (selector == null) {
                throw new ArgumentNullException(nameof(selector));
            }

            // The selector's result is returned unchanged, so a failing selector turns this
            // success into a failure.
            return _error == null ? selector(_value) : new MethodResult<TResult>(_error);
        }

        /// <summary>
        /// Implicitly upgrades the execution result to a MethodResult with the given temporary selector, then invokes
        /// the given result selector function with this instance's value and the result of the temporary selector's value.
        /// The resulting MethodResult instance is returned by this method.
        /// </summary>
        public MethodResult<TResult> SelectMany<TTemp, TResult>([NotNull, InstantHandle] Func<T, MethodResult<TTemp>> tempSelector,
                                                                [NotNull, InstantHandle] Func<T, TTemp, TResult> resultSelector) {
            if (tempSelector == null) {
                throw new ArgumentNullException(nameof(tempSelector));
            }
            if (resultSelector == null) {
                throw new ArgumentNullException(nameof(resultSelector));
            }

            // On an existing error neither selector is called, and the first error wins.
            if (_error != null) {
                return new MethodResult<TResult>(_error);
            }
            var tempValue = tempSelector(_value);
            // A failure from tempSelector replaces the result, and resultSelector runs only when
            // both steps succeeded.
            return tempValue._error == null
                ? new MethodResult<TResult>(resultSelector(_value, tempValue._value))
                : new MethodResult<TResult>(tempValue._error);
        }



        /// <summary>
        /// Implicitly upgrades the result to a generic MethodSelector if this instance has no error, and
        /// invokes the given predicate with this instance's value.
        /// Returns this instance (downgraded to an IMaybe (non-generic) if the predicate returns true, or this instance's error
        /// value is not null, and returns a new MethodResult instance from the void value if the predicate returns false.
        /// </summary>
        public IMaybe<T> Where(Func<T, bool> predicate) {
            // This checks for null even though the signature has no NotNull annotation.
            if (predicate == null) {
                throw new ArgumentNullException(nameof(predicate));
            }
            
            // An error result is returned as itself, boxed to IMaybe<T>, and the predicate is not
            // called. A rejected value becomes an empty Maybe, not a MethodResult, so callers get
            // two different runtime types back.
            return _error != null || predicate(_value) ? this : (IMaybe<T>)Maybe<T>.Nothing;
        }

        /// <summary>
        /// Converts this instance to a Maybe, so that instances that hold a value result in a Maybe
        /// which contains that value, and instances that represent an error result in the invocation of the given method
        /// and in a Maybe with no value being returned.
        /// </summary>
        public Maybe<T> AsMaybe([NotNull, InstantHandle] Action<Exception> onError) {
            // The implicit conversion from T is used here, so a success holding null becomes a
            // Maybe that has a value.
            if(_error == null) {
                return _value;
            }
            // onError is reached only on the error path, and the exception is passed without
            // PrepForRemoting.
            onError(_error);
            return Maybe<T>.Nothing;
        }




        /// <summary>
        /// Through IMaybe, any success counts as having a value, including one that holds null.
        /// </summary>
        bool IMaybe<T>.HasValue => IsSuccess;

        /// <summary>
        /// The interface versions box the typed results these methods return.
        /// </summary>
        IMaybe<TResult> IMaybe<T>.Cast<TResult>() => Cast<TResult>();
        IMaybe<TResult> IMaybe<T>.Select<TResult>(Func<T, TResult> selector) => Select(selector);
        

        /// <summary>
        /// Gets the result instance as a MethodResult instance if and only if the instance has no error. Otherwise,
        /// it initializes a void MethodResult instance that represents the error held by this intance and returns it.
        /// </summary>
        public MethodResult<TResult> Cast<TResult>() {
            // An existing error is kept, and the value is not inspected.
            if (_error != null) {
                return new MethodResult<TResult>(_error);
            }
            // The type pattern fails on null. A success holding null therefore becomes an
            // InvalidCastException even when TResult is T. For example, a MethodResult<string>
            // holding null cast to string yields an error.
            if (_value is TResult value) {
                return new MethodResult<TResult>(value);
            }
            // A failed cast becomes an error result instead of throwing, so chained calls stay in
            // the result flow.
            return new MethodResult<TResult>(new InvalidCastException($"Unable to cast object of type '{typeof(T)}' to type '{typeof(TResult)}'."));
        }



        /// <summary>
        /// Determines whether the result instance holds no exception and a value equal to the given value.
        /// </summary>
        public bool Equals([CanBeNull] T value) => _error == null && Equals(_value, value);
        
        /// <summary>
        /// Determines whether the exception and value contained by the result instance are equal to those of the given result.
        /// </summary>
        public bool Equals(MethodResult<T> result) => Equals(_error, result._error) && Equals(_value, result._value);
        
        /// <summary>
        /// Determines whether the exception contained by the result instance is equal to the given exception.
        /// </summary>
        public bool Equals([CanBeNull] Exception error) => Equals(_error, error);
        
        /// <summary>
        /// Determines whether the result instance is equal to the given object instance.
        /// </summary>
        public override bool Equals([CanBeNull] object obj) => obj is MethodResult<T> r ? Equals(r) : obj is T v ? Equals(v) : Equals(obj as Exception);

        /// <summary>
        /// Gets the hash code of the exception, or of the value if there is no exception.
        /// </summary>
        public override int GetHashCode() => _error == null ? _value?.GetHashCode() ?? 0 : _error.GetHashCode();
        
        /// <summary>
        /// Gets the string representation of the exception, or of the value if there is no exception.
        /// </summary>
        public override string ToString() => _error != null ? _error.ToString() : _value?.ToString() ?? "";
        
        
        /// <summary>
        /// Determines whether the two results are equal.
        /// </summary>
        public static bool operator ==(MethodResult<T> r1, MethodResult<T> r2) => r1.Equals(r2);
        
        /// <summary>
        /// Determines whether the two results are different.
        /// </summary>
        public static bool operator !=(MethodResult<T> r1, MethodResult<T> r2) => !r1.Equals(r2);
        
        /// <summary>
        /// Determines whether the result is a successfull result and contains the given value.
        /// </summary>
        public static bool operator ==(MethodResult<T> result, [CanBeNull] T value) => result.Equals(value);
        
        /// <summary>
        /// Determines whether the result is not a successfull result containing the given value.
        /// </summary>
        public static bool operator !=(MethodResult<T> result, [CanBeNull] T value) => !result.Equals(value);
        

        /// <summary>
        /// Determines whether the result is a successfull result and contains the given value.
        /// </summary>
        public static bool operator ==([CanBeNull] T value, MethodResult<T> result) => result.Equals(value);
        
        /// <summary>
        /// Determines whether the result is not a successfull result containing the given value.
        /// </summary>
        public static bool operator !=([CanBeNull] T value, MethodResult<T> result) => !result.Equals(value);

        /// <summary>
        /// Gets the result instance as a void result that has no value. But it may
        /// contain an exception.
        /// </summary>
        public static implicit operator MethodResult(MethodResult<T> result) => result._error == null ? MethodResult.Void : new MethodResult(result._error);

        /// <summary>
        /// Gets a MethodResult instance from a one that has no value. A value
        /// is initialized with the default value of its type.
        /// </summary>
        public static implicit operator MethodResult<T>(MethodResult result) => result.IsSuccess ? Default : new MethodResult<T>(result.Error);

        /// <summary>
        /// Gets the value held by the result instance. It throws an exception if the instance has
        /// no value but holds an exception. That exception is the one return by the error property.
        /// </summary>
        public static implicit operator T(MethodResult<T> result) => result.Value;

        /// <summary>
        /// Gets a value indicating wheter the result instance has a value or it has only an exception.
        /// </summary>
        public static implicit operator bool(MethodResult<T> result) => result.IsSuccess;

        /// <summary>
        /// Implicitly converts from a value to a result instance.
        /// </summary>
        public static implicit operator MethodResult<T>([CanBeNull] T value) => new MethodResult<T>(value);

        /// <summary>
        /// Implicitly converts from an exception to a result instance.
        /// </summary>
        public static implicit operator MethodResult<T>([CanBeNull] Exception error) => error == null ? Default : new MethodResult<T>(error);
    }
}
