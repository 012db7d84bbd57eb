using System;

namespace MiroNor {
	/// <summary>
	/// <see cref="IObservableValue.ValueChanged"/> イベントのデータです。
	/// </summary>
	public class ValueChangedEventArgs : EventArgs {
		/// <summary>
		/// Both values are stored as given; either can be null.
		/// </summary>
		public ValueChangedEventArgs(object oldValue, object newValue) {
			OldValue = oldValue;
			NewValue = newValue;
		}

		/// <summary>
		/// 変更前の値です。
		/// </summary>
		public object OldValue { get; }

		/// <summary>
		/// 変更後の値です。
		/// </summary>
		public object NewValue { get; }
	}
}
