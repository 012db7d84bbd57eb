using System.Collections.Generic;

namespace MiroNor.Linq
{
	/// <summary>
	///     An equality comparer that never considers two values equal, so that every assignment counts as a change.
	/// </summary>
	/// <typeparam name="T">The type of the compared values.</typeparam>
	public sealed class NeverEqualsEqualityComparer<T> : IEqualityComparer<T>
	{
		/// <summary>
		///     The single instance.
		/// </summary>
		public static readonly NeverEqualsEqualityComparer<T> Instance = new NeverEqualsEqualityComparer<T>();

		/// <summary>
		/// The constructor is private, so Instance is the only one. Hashes follow the value's own
		/// hash even though Equals never returns true.
		/// </summary>
		private NeverEqualsEqualityComparer() { }

		/// <inheritdoc />
		public bool Equals(T x, T y) { return false; }

		/// <inheritdoc />
		public int GetHashCode(T obj) { return obj == null ? 0 : obj.GetHashCode(); }
	}
}
