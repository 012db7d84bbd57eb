/*
 * Two variants, one with an untyped source and object selector and one typed, keep Value equal to
 * the selector applied to the source's current value. Each subscribes weakly to the source's
 * ValueChanged and recomputes on every change, and each passes its optional comparer to the base
 * class.
 */
using System;
using System.Collections.Generic;

namespace MiroNor.Linq
{
	internal sealed class ObservableValueSelect<TResult> : ObservableValueBase<TResult>
	{
		private readonly Func<object, TResult> _selector;
		private readonly IDisposable _sourceChangedRegistration;

		public ObservableValueSelect(IObservableValue source, Func<object, TResult> selector, IEqualityComparer<TResult> comparer = null)
			: base(comparer)
		{
			_selector = selector;
			_sourceChangedRegistration = NotifyPropertyChanged.RegisterValueChangedWeak(
				source,
				OnSourceChanged);

			// Computes the first result in the constructor, so the selector runs once even if the
			// source never changes.
			ResetValue(source.Value);
		}

		private void OnSourceChanged(object sender, ValueChangedEventArgs e)
		{
			ResetValue(e.NewValue);
		}

		private void ResetValue(object sourceValue)
		{
			Value = _selector(sourceValue);
		}

		/// <inheritdoc />
		public void Dispose()
		{
			_sourceChangedRegistration.Dispose();
		}
	}

	internal sealed class ObservableValueSelect<TSource, TResult> : ObservableValueBase<TResult>
	{
		private readonly Func<TSource, TResult> _selector;
		private readonly IDisposable _sourceChangedRegistration;

		public ObservableValueSelect(IObservableValue<TSource> source, Func<TSource, TResult> selector, IEqualityComparer<TResult> comparer = null)
			: base(comparer)
		{
			_selector = selector;
			_sourceChangedRegistration = NotifyPropertyChanged.RegisterValueChangedWeak(
				source,
				OnSourceChanged);

			ResetValue(source.Value);
		}

		private void OnSourceChanged(object sender, ValueChangedEventArgs e)
		{
			// NewValue arrives as object and is cast back to TSource before the selector sees it.
			ResetValue((TSource)e.NewValue);
		}

		private void ResetValue(TSource sourceValue)
		{
			Value = _selector(sourceValue);
		}

		/// <inheritdoc />
		public void Dispose()
		{
			_sourceChangedRegistration.Dispose();
		}
	}
}
