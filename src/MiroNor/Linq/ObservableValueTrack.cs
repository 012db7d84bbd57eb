/*
 * Follows a source observable value and also re-sets its current value whenever a second trigger
 * fires: either a property chain reporting a change, or a named event on a target object found by
 * reflection. Both paths end in ResetValue, which assigns Value. For a trigger the current Value
 * is passed back in, so whether that counts as a change rests on the NeverEqualsEqualityComparer
 * handed to the base. Dispose removes both the source registration and the trigger registration.
 */
using System;
using System.Linq;

namespace MiroNor.Linq
{
	internal sealed class ObservableValueTrack<T> : ObservableValueBase<T>, IDisposable
	{
		private readonly IDisposable _sourceChangedRegistration;
		private readonly IDisposable _trackRegistration;

		public ObservableValueTrack(IObservableValue<T> source, PropertyChain propertyChain)
			: base(NeverEqualsEqualityComparer<T>.Instance)
		{
			_sourceChangedRegistration = NotifyPropertyChanged.RegisterValueChangedWeak(source, OnValueChanged);
			_trackRegistration = NotifyPropertyChanged.RegisterValueChangedWeak(propertyChain, (s, e) => ResetValue(Value));
			ResetValue(source.Value);
		}

		public ObservableValueTrack(IObservableValue<T> source, object target, string @event)
			: base(NeverEqualsEqualityComparer<T>.Instance)
		{
			_sourceChangedRegistration = NotifyPropertyChanged.RegisterValueChangedWeak(source, OnValueChanged);

			// GetEvent sees only public events; failing that, public and non-public instance
			// events are searched by exact name, then by a name ending in a dot plus the name, as
			// explicitly implemented interface events are named.
			var targetEvent = target.GetType().GetEvent(@event);
			if (targetEvent == null)
			{
				// also look in base
				var events = target.GetType().GetEvents(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);
				targetEvent = events.FirstOrDefault(ev => ev.Name == @event) ?? events.FirstOrDefault(ev => ev.Name.EndsWith("." + @event));
			}

			if (targetEvent == null)
			{
				throw new ArgumentException("The event couldnt be accessed", "event");
			}

			ResetValue(source.Value);

			_trackRegistration = new EventRegistration(target, targetEvent, 
				() => ResetValue(Value));
		}

		private void OnValueChanged(object sender, ValueChangedEventArgs e)
		{
			// The boxed new value from the source is cast back to T.
			ResetValue((T)e.NewValue);
		}

		private void ResetValue(T sourceValue)
		{
			Value = sourceValue;
		}

		public void Dispose()
		{
			_sourceChangedRegistration.Dispose();
			_trackRegistration.Dispose();
		}

		/// <summary>
		/// Keeps the emitted delegate so Dispose removes exactly the instance that was added.
		/// </summary>
		private class EventRegistration : IDisposable
		{
			private readonly object _target;
			private readonly System.Reflection.EventInfo _eventInfo;
			private readonly Delegate _registeredDelegate;

			public EventRegistration(object target, System.Reflection.EventInfo eventInfo, System.Action whenRaised)
			{
				_target = target;
				_eventInfo = eventInfo;
				_registeredDelegate = EventRegistrationHelper.Register(target, eventInfo, whenRaised);
			}

			public void Dispose()
			{
				EventRegistrationHelper.Deregister(_target, _eventInfo, _registeredDelegate);
			}
		}
	}
}
