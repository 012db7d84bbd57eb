using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MiroNor.Linq
{
	/// <summary>
	///     Base of the observable values that compute their own value; setting <see cref="Value" /> to a value that
	///     differs from the current one raises <see cref="PropertyChanged" /> and <see cref="ValueChanged" />.
	/// </summary>
	/// <typeparam name="T">The type of value.</typeparam>
	public abstract class ObservableValueBase<T> : IObservableValue<T>
	{
		private readonly IEqualityComparer<T> _comparer;
		private T _value;

		/// <param name="comparer">Decides whether a new value differs from the current one; null for the default comparer.</param>
		protected ObservableValueBase(IEqualityComparer<T> comparer)
		{
			_comparer = comparer ?? EqualityComparer<T>.Default;
		}

		/// <inheritdoc />
		public event EventHandler<ValueChangedEventArgs> ValueChanged;

		/// <inheritdoc />
		public event PropertyChangedEventHandler PropertyChanged;

		/// <inheritdoc />
		public T Value
		{
			get { return _value; }
			protected set
			{
				var oldValue = _value;
				// With the default comparer, setting an equal value raises no events; a comparer
				// that never reports equal makes every set raise both events.
				if (_comparer.Equals(oldValue, value))
				{
					return;
				}

				// The field is stored before the events fire, so handlers that read Value already
				// see the new value.
				_value = value;
				PropertyChanged?.Invoke(this, ObservableValue.ValueChangedEventArgs);
				ValueChanged?.Invoke(this, new ValueChangedEventArgs(oldValue, value));
			}
		}

		/// <inheritdoc />
		object IObservableValue.Value => Value;
	}
}
