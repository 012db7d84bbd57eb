/*
 * Observable value fixed at construction; since it never changes, its PropertyChanged and
 * ValueChanged accessors accept subscribers and drop them.
 */
namespace MiroNor.Linq
{
	internal sealed class SimpleObservableValue<T> : IObservableValue<T>
	{
		private readonly T _value;

		public SimpleObservableValue(T value)
		{
			_value = value;
		}

		#region IObservableValue<T> Members

		event System.ComponentModel.PropertyChangedEventHandler
			System.ComponentModel.INotifyPropertyChanged.PropertyChanged
		{
			add { }
			remove { }
		}

		event System.EventHandler<MiroNor.ValueChangedEventArgs>
			MiroNor.IObservableValue.ValueChanged
		{
			add { }
			remove { }
		}

		public T Value
		{
			get { return _value; }
		}

		/// <summary>
		/// The non-generic view returns the same value, boxed for value types.
		/// </summary>
		object IObservableValue.Value
		{
			get { return Value; }
		}

		#endregion
	}
}
