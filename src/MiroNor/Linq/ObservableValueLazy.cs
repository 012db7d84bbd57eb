/*
 * Delays building the inner observable value until Value is first read, then re-raises that
 * value's changes as PropertyChanged and ValueChanged on this wrapper.
 */
using System;
using System.ComponentModel;

namespace MiroNor.Linq
{
	internal sealed class ObservableValueLazy<T> : IObservableValue<T>
	{
		private IObservableValue<T> _value;

		private Func<IObservableValue<T>> _valueFactory;

		private IDisposable _valueChangedRegistration;

		public ObservableValueLazy(Func<IObservableValue<T>> valueFactory)
		{
			_valueFactory = valueFactory;
		}

		public event EventHandler<ValueChangedEventArgs> ValueChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		public T Value
		{
			get
			{
				// A non-null factory means the value is not built yet; clearing it makes the
				// factory run only once, and no change is forwarded before this first read.
				if (_valueFactory != null)
				{
					_value = _valueFactory();
					_valueFactory = null;
					_valueChangedRegistration = NotifyPropertyChanged.RegisterValueChangedWeak(
						_value,
						OnValueChanged);
				}
				return _value.Value;
			}
		}

		private void OnValueChanged(object sender, ValueChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, ObservableValue.ValueChangedEventArgs);
			ValueChanged?.Invoke(this, e);
		}

		/// <inheritdoc />
		object IObservableValue.Value => Value;

		/// <inheritdoc />
		public void Dispose()
		{
			// No registration exists if Value was never read.
			_valueChangedRegistration?.Dispose();
		}
	}
}
