/*
 * Exposes, as a list, the sequence a selector produces from an observable value's current content.
 * When the source value changes, ResetResult swaps in a fresh inner sequence, moves the change
 * subscription to it and raises a Reset; changes made inside the current inner sequence are
 * forwarded as they come. The indexer, Count and enumeration all read the current _result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using MiroNor.Collections;

namespace MiroNor.Linq
{
	/// <summary>
	/// This type is created by and can only be by <see cref="ObservableValue.SelectMany{TSource, TResult}(IObservableValue{TSource}, Func{TSource, IEnumerable{TResult}})"/>.
	/// </summary>
	public sealed class ObservableValueSelectMany<TSource, TResult> : IObservableEnumerable<TResult>
	{
		private readonly Func<TSource, IEnumerable<TResult>> _selector;

		private readonly IDisposable _sourceChangedRegistration;

		/// <summary>
		/// Replaced wholesale on each source change; this type never disposes it.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed")]
		private IObservableEnumerable<TResult> _result;

		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed")]
		private IDisposable _resultChangedRegistration;

		/// <param name="source">The outer value.</param>
		/// <param name="selector">The function to apply to <paramref name="source"/>.</param>
		/// <exception cref="ArgumentNullException">sourceIsNull -or- selectorIsNull.</exception>
		public ObservableValueSelectMany(IObservableValue<TSource> source, Func<TSource, IEnumerable<TResult>> selector)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (selector == null)
			{
				throw new ArgumentNullException(nameof(selector));
			}

			_selector = selector;
			_sourceChangedRegistration = NotifyPropertyChanged.RegisterValueChangedWeak(source, OnSourceChanged);
			// Builds the first inner sequence in the constructor, so _result is set before any
			// member reads it.
			ResetResult(source.Value);
		}

		private void OnSourceChanged(object sender, ValueChangedEventArgs e)
		{
			ResetResult((TSource)e.NewValue);
		}

		private void ResetResult(TSource value)
		{
			// Dropping the old subscription first stops the replaced sequence's changes from
			// reaching this view's listeners.
			if (_resultChangedRegistration != null)
			{
				_resultChangedRegistration.Dispose();
			}
			// The selector's output is wrapped by AsObservableEnumerable so that its changes can
			// be subscribed to.
			_result = _selector(value).AsObservableEnumerable();
			_resultChangedRegistration = NotifyCollectionChanged.RegisterCollectionChangedWeak(_result, OnResultCollectionChanged);

			// A Reset is raised because the whole content may differ, followed by a Count
			// notification.
			NotifyCollectionChangedEventHandler.RaiseReset(CollectionChanged, this);
			RaiseCountChanged();
		}

		private void OnResultCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// The args are passed on unchanged because this view's positions match _result's one
			// to one.
			CollectionChanged?.Invoke(this, e);
			RaiseCountChanged();
		}

		#region INotifyPropertyChanged

		/// <inheritdoc />
		[SuppressMessage("Microsoft.Reliability", "CA2004:RemoveCallsToGCKeepAlive", Justification = "The user may need to call Dispose later.")]
		public event PropertyChangedEventHandler PropertyChanged;

		#region INotifyCollectionChanged

		/// <inheritdoc />
		[SuppressMessage("Microsoft.Reliability", "CA2004:RemoveCallsToGCKeepAlive", Justification = "The user may need to call Dispose later.")]
		public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

		#endregion

		private void RaiseCountChanged()
		{
			PropertyChanged?.Invoke(this, ObservableEnumerable.CountPropertyEventArgs);
		}

		#endregion

		/// <inheritdoc />
		public TResult this[int index] => _result[index];

		/// <inheritdoc />
		public int Count => _result.Count;

		/// <inheritdoc />
		public IEnumerator<TResult> GetEnumerator()
		{
			return _result.GetEnumerator();
		}

		/// <inheritdoc />
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <inheritdoc />
		public void Dispose()
		{
			_sourceChangedRegistration.Dispose();
			// Set by the constructor's ResetResult call, so it is non-null here.
			_resultChangedRegistration.Dispose();
		}
	}
}
