using System;
using System.Collections.Specialized;

namespace MiroNor.Linq
{
	/// <summary>
	///     Registers handlers to CollectionChanged without the source keeping the handler alive.
	/// </summary>
	/// <remarks>
	///     The handler lives as long as the returned registration: keep it, and dispose it to deregister.
	///     Once the registration is collected, the source drops the handler.
	/// </remarks>
	public static class NotifyCollectionChanged
	{
		/// <summary>
		///     Registers <paramref name="handler" /> to <paramref name="source" />.CollectionChanged weakly.
		/// </summary>
		/// <returns>The registration; dispose it to deregister.</returns>
		public static IDisposable RegisterCollectionChangedWeak(this INotifyCollectionChanged source, System.Collections.Specialized.NotifyCollectionChangedEventHandler handler)
		{
			return new CollectionChangedWeakReference(source, handler);
		}

		/// <summary>
		/// This object holds the handler strongly. The source holds only the Registration, which
		/// reaches this object through a weak reference, so the source never keeps the handler
		/// alive.
		/// </summary>
		private sealed class CollectionChangedWeakReference : IDisposable
		{
			private readonly System.Collections.Specialized.NotifyCollectionChangedEventHandler _handler;
			private readonly Registration _registration;

			public CollectionChangedWeakReference(INotifyCollectionChanged source, System.Collections.Specialized.NotifyCollectionChangedEventHandler handler)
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
				// Registration subscribes at once. It must not hold this object strongly, or the
				// source would keep the handler alive.
				_registration = new Registration(this, source);
			}

			public void Dispose()
			{
				// Dispose deregisters now and suppresses finalization, so the finalizer never
				// deregisters a second time.
				GC.SuppressFinalize(this);
				_registration.Deregister();
			}

			~CollectionChangedWeakReference()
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
				private readonly INotifyCollectionChanged _source;

				public Registration(CollectionChangedWeakReference @this, INotifyCollectionChanged source)
				{
					_this = new WeakReference(@this);
					_source = source;
					_source.CollectionChanged += RaiseCollectionChanged;
				}

				private void RaiseCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
				{
					// Once this object is collected, the first event after that detaches the
					// Registration, and that event is dropped.
					var target = (CollectionChangedWeakReference)_this.Target;
					if (target == null)
					{
						Deregister();
						return;
					}
					target._handler(sender, e);
				}

				public void Deregister()
				{
					_source.CollectionChanged -= RaiseCollectionChanged;
				}
			}
		}
	}
}
