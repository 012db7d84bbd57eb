/*
 * Holds its owner only through a WeakReference while subscribing to the value's ValueChanged, so
 * the value keeps this registration alive but not the owner.
 */
using System;

namespace MiroNor.Linq
{
	internal sealed partial class ValueChangedWeakReference
	{
		private sealed partial class Registration
		{
			public Registration(ValueChangedWeakReference @this, IObservableValue value)
			{
				_this = new WeakReference(@this);
				_value = value;
				_value.ValueChanged += RaiseValueChanged;
			}
		}
	}
}
