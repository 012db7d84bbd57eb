/*
 * Declares a value exposed through Value, with PropertyChanged and a ValueChanged event, in an
 * untyped form and a generic form that redeclares Value with type T.
 */
using System;
using System.ComponentModel;

namespace MiroNor {
	/// <summary>
	/// 観測可能な値のインターフェースです。
	/// </summary>
	public interface IObservableValue : INotifyPropertyChanged {
		object Value { get; }
		event EventHandler<ValueChangedEventArgs> ValueChanged;
	}
	/// <summary>
	/// 観測可能な値のインターフェースです。
	/// </summary>
	public interface IObservableValue<out T> : IObservableValue {
		new T Value { get; }
	}
}
