/*
 * Flattens an observable holding another observable into one observable of the inner value. On
 * each outer change it drops the subscription on the previous inner observable, subscribes to the
 * new one and raises its own change from the old inner value to the new one. Changes of the
 * current inner observable are forwarded. A null inner observable reads as default(T).
 */
using System;
using System.ComponentModel;

namespace MiroNor.Linq
{
	internal sealed class ObservableValueUnwrap<T> :
		IObservableValue<T>, IDisposable
	{
		private readonly IDisposable _sourceChangedRegistration;
		private IObservableValue<T> _value;
		private IDisposable _valueChangedRegistration;

		public ObservableValueUnwrap(IObservableValue<IObservableValue<T>> source)
		{
			_sourceChangedRegistration = NotifyPropertyChanged.RegisterValueChangedWeak(
				source, OnSourceChanged);

			_value = source.Value;
			if (source.Value != null)
			{
				_valueChangedRegistration = NotifyPropertyChanged.RegisterValueChangedWeak(
					source.Value, OnValueChanged);
			}
		}

		#region IObservableValue<T> Members

		public event EventHandler<ValueChangedEventArgs> ValueChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		public T Value
		{
			get
			{
				if (_value == null)
					return default(T);
				return _value.Value;
			}
		}

		#endregion

		private void OnSourceChanged(object sender, ValueChangedEventArgs e)
		{
			ResetValue((IObservableValue<T>)e.NewValue);
		}

		private void ResetValue(IObservableValue<T> value)
		{
			if (_valueChangedRegistration != null)
				_valueChangedRegistration.Dispose();

			// Read through Value before _value is replaced, so it is the previous inner value, or
			// default(T) if there was none.
			var oldValue = Value;
			_value = value;
			var newValue = value == null ? default(T) : value.Value;
			_valueChangedRegistration = value == null ? null :
				NotifyPropertyChanged.RegisterValueChangedWeak(value, OnValueChanged);

			OnValueChanged(this, new ValueChangedEventArgs(oldValue, newValue));
		}

		private void OnValueChanged(object sender, ValueChangedEventArgs e)
		{
			// Raises PropertyChanged, then ValueChanged; forwarded inner changes keep their args
			// but report this as sender.
			var propertyChangedHandler = PropertyChanged;
			if (propertyChangedHandler != null)
				propertyChangedHandler(this, ObservableValue.ValueChangedEventArgs);

			var handler = ValueChanged;
			if (handler != null)
				handler(this, e);
		}

		object IObservableValue.Value
		{
			get { return Value; }
		}

		public void Dispose()
		{
			_sourceChangedRegistration.Dispose();
			if (_valueChangedRegistration != null)
				_valueChangedRegistration.Dispose();
		}
	}
}
