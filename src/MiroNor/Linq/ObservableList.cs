using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using MiroNor.Collections;

namespace MiroNor.Linq
{
	/// <summary>
	///     Provides query methods over <see cref="IObservableList{T}" /> types.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1724:TypeNamesShouldNotMatchNamespaces")]
	public static class ObservableList
	{
		/// <summary>
		///     Returns <paramref name="source" /> typed as an <see cref="IObservableList{T}" />.
		/// </summary>
		/// <typeparam name="T">The type of elements of source.</typeparam>
		/// <param name="source">The list to return.</param>
		/// <returns><paramref name="source" />.</returns>
		public static IObservableList<T> AsObservableEnumerable<T>(this IObservableList<T> source) { return source; }

		/// <summary>
		///     Wraps an <see cref="ObservableCollection{T}" /> instance in a <see cref="IObservableList{T}" /> instance.
		/// </summary>
		/// <typeparam name="T">The type of elements of source.</typeparam>
		/// <param name="source">The collection to wrap.</param>
		/// <returns>An <see cref="IObservableList{T}" /> instance that acts as the wrapper for <paramref name="source" />.</returns>
		/// <exception cref="ArgumentNullException">sourceIsNull.</exception>
		[SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
		[SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames")]
		public static IObservableList<T> AsObservableList<T>(this ObservableCollection<T> source)
		{
			// Rejects null up front, so the caller gets an ArgumentNullException naming source
			// rather than a failure inside the wrapper.
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			// A new wrapper is created on every call. Unlike the IList overload, there is no check
			// for a collection that already implements IObservableList.
			return new ListWrapper<T>(source);
		}

		/// <summary>
		///     Wraps an <see cref="IList{T}" /> instance in a <see cref="IObservableList{T}" /> instance.
		/// </summary>
		/// <typeparam name="T">The type of elements of source.</typeparam>
		/// <param name="source">The collection to wrap.</param>
		/// <returns>An <see cref="IObservableList{T}" /> instance that acts as the wrapper for <paramref name="source" />.</returns>
		/// <exception cref="ArgumentNullException">sourceIsNull.</exception>
		[SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
		[SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames")]
		public static IObservableList<T> AsObservableList<T>(this IList<T> source)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			// A list that already implements IObservableList is returned as is, so wrappers never
			// stack. Passing in the result of an earlier call returns that same object.
			return source as IObservableList<T> ?? new ListWrapper<T>(source);
		}
	}
}
