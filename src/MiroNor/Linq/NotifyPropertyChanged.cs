using System;
using System.ComponentModel;

namespace MiroNor.Linq
{
	/// <summary>
	///     Registers handlers to PropertyChanged and ValueChanged without the source keeping the handler alive.
	/// </summary>
	/// <remarks>
	///     The handler lives as long as the returned registration: keep it, and dispose it to deregister.
	///     Once the registration is collected, the source drops the handler.
	/// </remarks>
	public static class NotifyPropertyChanged
	{
		/// <summary>
		///     Registers <paramref name="handler" /> to <paramref name="source" />.PropertyChanged weakly.
		/// </summary>
		/// <returns>The registration; dispose it to deregister.</returns>
		public static IDisposable RegisterPropertyChangedWeak(this INotifyPropertyChanged source, PropertyChangedEventHandler handler)
		{
			return new PropertyChangedWeakReference(source, handler);
		}

		/// <summary>
		///     Registers <paramref name="handler" /> to <paramref name="source" />.ValueChanged weakly.
		/// </summary>
		/// <returns>The registration; dispose it to deregister.</returns>
		public static IDisposable RegisterValueChangedWeak(this IObservableValue source, EventHandler<ValueChangedEventArgs> handler)
		{
			return new ValueChangedWeakReference(source, handler);
		}

		/// <summary>
		/// This object holds the handler strongly. The source holds only the Registration, which
		/// reaches this object through a weak reference.
		/// </summary>
		private sealed class PropertyChangedWeakReference : IDisposable
		{
			private readonly PropertyChangedEventHandler _handler;
			private readonly Registration _registration;

			public PropertyChangedWeakReference(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
			{
				if (source == null)
				{
					throw new ArgumentNullException(nameof(source));
				}

				if (handler == null)
				{
					throw new ArgumentNullException(nameof(handler));
				}

				_handler = handler;
				// Registration subscribes at once and holds this object only weakly, so keeping
				// the returned registration is what keeps the handler alive.
				_registration = new Registration(this, source);
			}

			public void Dispose()
			{
				// Deregistering here and suppressing finalization means the finalizer never
				// removes the handler a second time.
				GC.SuppressFinalize(this);
				_registration.Deregister();
			}

			~PropertyChangedWeakReference()
			{
				// During shutdown the source may already be finalized, so deregistering is
				// skipped.
				if (!Environment.HasShutdownStarted)
				{
					_registration.Deregister();
				}
			}

			private sealed class Registration
			{
				private readonly WeakReference _this;
				private readonly INotifyPropertyChanged _source;

				public Registration(PropertyChangedWeakReference @this, INotifyPropertyChanged source)
				{
					_this = new WeakReference(@this);
					_source = source;
					_source.PropertyChanged += RaisePropertyChanged;
				}

				private void RaisePropertyChanged(object sender, PropertyChangedEventArgs e)
				{
					// Once this object is collected, the first PropertyChanged after that removes
					// the subscription from the source, and that event is not passed on.
					var target = (PropertyChangedWeakReference)_this.Target;
					if (target == null)
					{
						Deregister();
						return;
					}
					target._handler(sender, e);
				}

				public void Deregister()
				{
					_source.PropertyChanged -= RaisePropertyChanged;
				}
			}
		}
	}
}
