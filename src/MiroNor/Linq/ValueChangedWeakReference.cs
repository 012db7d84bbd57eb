/*
 * Links a handler to an observable value's ValueChanged without the value keeping the handler's
 * owner alive, because Registration reaches its owner only through a WeakReference. Unsubscribing
 * happens on Dispose, in the finalizer, or on the first event after the owner has been collected.
 */
using System;

namespace MiroNor.Linq
{
	internal sealed partial class ValueChangedWeakReference : IDisposable
	{
		private readonly EventHandler<ValueChangedEventArgs> _handler;
		private readonly Registration _registration;

		public ValueChangedWeakReference(IObservableValue value, EventHandler<ValueChangedEventArgs> handler)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			if (handler == null)
			{
				throw new ArgumentNullException(nameof(handler));
			}

			_handler = handler;

			_registration = new Registration(this, value);
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);

			_registration.Deregister();
		}

		~ValueChangedWeakReference()
		{
			// Skipped once the runtime is shutting down.
			if (!Environment.HasShutdownStarted)
			{
				_registration.Deregister();
			}
		}

		private sealed partial class Registration
		{
			private readonly WeakReference _this;

			private readonly IObservableValue _value;

			private void RaiseValueChanged(object sender, ValueChangedEventArgs e)
			{
				var target = (ValueChangedWeakReference)_this.Target;
				// The owner was collected, so the subscription removes itself.
				if (target == null)
				{
					Deregister();
					return;
				}
				target._handler(sender, e);
			}

			public void Deregister()
			{
				_value.ValueChanged -= RaiseValueChanged;
			}
		}
	}
}
