/*
 * Base class for typed events, each carrying a required name, a client id and a case-insensitive
 * data bag. An instance becomes an Event through EventBuilder.Build, either explicitly or through
 * the implicit conversion.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Event {
	public abstract class EventPrototype {
		/// <summary>
		/// Reflection handles are looked up by property name once. Renaming a property without
		/// updating its string leaves the field null.
		/// </summary>
		[NotNull]
		public static readonly PropertyInfo EventName_PropertyInfo = typeof(EventPrototype).GetProperty("EventName");

		[NotNull]
		public static readonly PropertyInfo ClientId_PropertyInfo = typeof(EventPrototype).GetProperty("ClientId");

		[NotNull]
		public static readonly PropertyInfo Data_PropertyInfo = typeof(EventPrototype).GetProperty("Data");

		protected EventPrototype([NotNull]string eventName) {
			EventName = eventName ?? throw new ArgumentNullException(nameof(eventName));

			// Keys use invariant-culture, case-insensitive comparison, so "Key" and "key" address
			// the same entry.
			Data = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
		}

		protected EventPrototype([NotNull]string eventName, Guid clientId)
			: this(eventName) {
			ClientId = clientId;
		}

		[NotNull]
		[EventBuilder.Ignore]
		public string EventName { get; }

		[EventBuilder.Ignore]
		public Guid ClientId { get; set; }

		[CanBeNull]
		[EventBuilder.Ignore]
		public IDictionary<string, object> Data { get; set; }

		[NotNull]
		public virtual Event ToEvent() {
			return EventBuilder.Build(this);
		}

		[System.Diagnostics.Contracts.Pure]
		[ContractAnnotation("prototype:null => null; prototype:notnull => notnull")]
		public static implicit operator Event(EventPrototype prototype) {
			return prototype?.ToEvent();
		}

	}
}
