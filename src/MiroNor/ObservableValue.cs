/*
 * Holds a settable value. A set that changes it under the default equality comparer raises
 * PropertyChanged first, then ValueChanged with the old and new values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MiroNor {
	/// <summary>
	/// 設定可能な観測可能な値です。値が変わると <see cref="ValueChanged"/> と <see cref="PropertyChanged"/> を発生させます。
	/// </summary>
	public class ObservableValue<T> : IObservableValue<T> {
		/// <summary>
		/// One shared instance serves every change, since the property name never varies.
		/// </summary>
		private static readonly PropertyChangedEventArgs ValuePropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(Value));
		private T _value;

		public event EventHandler<ValueChangedEventArgs> ValueChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		public T Value {
			get { return _value; }
			set {
				var oldValue = _value;
				// Setting 5 over 5 returns here, so neither event fires.
				if (EqualityComparer<T>.Default.Equals(oldValue, value)) {
					return;
				}
				_value = value;
				PropertyChanged?.Invoke(this, ValuePropertyChangedEventArgs);
				ValueChanged?.Invoke(this, new ValueChangedEventArgs(oldValue, value));
			}
		}

		object IObservableValue.Value => Value;
	}
}
