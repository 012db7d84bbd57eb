/*
 * Recomputes its value by calling resultSelector at construction and whenever any of the given
 * observable values changes; the selector gets no arguments, so it must read those values itself.
 */
using System;

namespace MiroNor.Linq
{
	internal sealed class ObservableValueZip<TResult> : ObservableValueBase<TResult>
	{
		private readonly IObservableValue[] _values;
		private readonly Func<TResult> _resultSelector;
		private readonly IDisposable[] _valueChangedRegistrations;

		public ObservableValueZip(Func<TResult> resultSelector, params IObservableValue[] values)
			: base(null)
		{
			_values = values;
			_resultSelector = resultSelector;

			_valueChangedRegistrations = new IDisposable[values.Length];
			for (int i = 0; i < _values.Length; i++)
			{
				_valueChangedRegistrations[i] = NotifyPropertyChanged.RegisterValueChangedWeak(
					values[i], OnSourceChanged);
			}

			ResetValue();
		}

		private void OnSourceChanged(object sender, ValueChangedEventArgs e)
		{
			// Sender and args are ignored; any change triggers a full recompute.
			ResetValue();
		}

		private void ResetValue()
		{
			Value = _resultSelector();
		}
	}
}
