using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace MiroNor.Linq
{
	/// <summary>
	///     Represents a wrapper around a value.
	/// </summary>
	/// <typeparam name="T">The type being wrapped.</typeparam>
	[SuppressMessage("Microsoft.Design", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
	public struct WrapperStruct<T> : IEquatable<WrapperStruct<T>>
	{
		/// <summary>
		///     The wrapped value.
		/// </summary>
		public readonly T Value;

		/// <summary>
		///     Initialises a new instance of the <see cref="WrapperStruct{T}" /> type.
		/// </summary>
		/// <param name="value">The value to wrap.</param>
		public WrapperStruct(T value) { Value = value; }

		/// <inheritdoc />
		[SuppressMessage("Microsoft.Usage", "CA2231:OverloadOperatorEqualsOnOverridingValueTypeEquals")]
		public bool Equals(WrapperStruct<T> other) { return Equals(Value, other.Value); }

		/// <inheritdoc />
		[SuppressMessage("Microsoft.Usage", "CA2231:OverloadOperatorEqualsOnOverridingValueTypeEquals")]
		[SuppressMessage("Microsoft.Usage", "CA1062:ValidateArgumentsOfPublicMethods")]
		public override bool Equals(object other) { return other is WrapperStruct<T> && Equals((WrapperStruct<T>)other); }

		/// <inheritdoc />
		[SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode")]
		public override int GetHashCode() { return Value != null ? Value.GetHashCode() : 0; }

		/// <summary>
		///     Performs an implicit conversion from <see cref="WrapperStruct{T}" /> to <typeparamref name="T" />.
		/// </summary>
		/// <param name="wrapper">The wrapper.</param>
		/// <returns>The implicitly converted wrapped value.</returns>
		[SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates")]
		[SuppressMessage("Microsoft.Interoperability", "CA1422:ValidatePlatformCompatibility")]
		[CLSCompliant(false)]
		public static implicit operator T(WrapperStruct<T> wrapper) { return wrapper.Value; }

		/// <summary>
		///     Performs an implicit conversion from <typeparamref name="T" /> to <see cref="WrapperStruct{T}" />.
		/// </summary>
		/// <param name="value">The value to be wrapped.</param>
		/// <returns>The implicitly created wrapper whose value was passed to the method.</returns>
		[SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates")]
		[SuppressMessage("Microsoft.Interoperability", "CA1422:ValidatePlatformCompatibility")]
		[CLSCompliant(false)]
		public static implicit operator WrapperStruct<T>(T value) { return new WrapperStruct<T>(value); }
	}

	/// <summary>
	///     An equality comparer for <see cref="WrapperStruct{T}" />.
	/// </summary>
	/// <typeparam name="T">The type being wrapped.</typeparam>
	public sealed class WrapperStructEqualityComparer<T> : IEqualityComparer<WrapperStruct<T>>
	{
		/// <summary>
		/// This is never null after construction, and it is used by both Equals and GetHashCode so
		/// the two agree. A null wrapped value hashes to 0 without calling the comparer, while
		/// Equals still hands nulls to it.
		/// </summary>
		private readonly IEqualityComparer<T> _valueComparer;

		/// <summary>
		///     Initialises a new instance of the <see cref="WrapperStructEqualityComparer{T}" /> type.
		/// </summary>
		/// <param name="valueComparer">
		///     An optional equality comparer for the wrapped values. If omitted the default equality
		///     <see cref="EqualityComparer{T}.Default" /> is used.
		/// </param>
		public WrapperStructEqualityComparer(IEqualityComparer<T> valueComparer = null)
		{
			// A null argument falls back to EqualityComparer<T>.Default. That uses IEquatable<T>
			// when T implements it, and Object.Equals otherwise.
			_valueComparer = valueComparer ?? EqualityComparer<T>.Default;
		}

		/// <inheritdoc />
		[SuppressMessage("Microsoft.Usage", "CA1062:ValidateArgumentsOfPublicMethods")]
		public bool Equals(WrapperStruct<T> x, WrapperStruct<T> y) { return _valueComparer.Equals(x.Value, y.Value); }

		/// <inheritdoc />
		[SuppressMessage("Microsoft.Usage", "CA1062:ValidateArgumentsOfPublicMethods")]
		public int GetHashCode(WrapperStruct<T> wrapper) { return wrapper.Value == null ? 0 : _valueComparer.GetHashCode(wrapper.Value); }
	}
}
