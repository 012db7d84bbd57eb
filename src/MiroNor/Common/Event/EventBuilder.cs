/*
 * Converts between typed EventPrototype objects and Event instances through a single private
 * instance of an ObjectBuilderBase subclass. Build passes the prototype's Data through Clone, lets
 * WriteDictionary add the prototype's properties, and then creates an Event. Parse and TryParse go
 * the other way through TryReadDictionary. The overrides tell the base class which properties to
 * exclude or to skip on get or set, and EnsureCIComparer normalizes dictionaries for Event.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Reflection;

namespace MiroNor.Common.Event
{
    public sealed class EventBuilder : ObjectBuilderBase
    {
        private EventBuilder() { }

        private static readonly EventBuilder Instance = new EventBuilder();

        /// <summary>
        /// Checked by ShouldExcludeProperty, alongside the three prototype properties that Build
        /// and TryParse handle directly.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
        public sealed class IgnoreAttribute : Attribute { }

        [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
        public sealed class IgnoreGetAttribute : Attribute { }

        [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
        public sealed class IgnoreSetAttribute : Attribute { }

        [NotNull]
        public static Event Build([NotNull]EventPrototype prototype)
        {
            if(prototype == null) { throw new ArgumentNullException("prototype"); }
            Dictionary<string, object> data;
            // A prototype without Data still gets a fresh ignore-case dictionary, so
            // WriteDictionary always has a target; otherwise Data goes through Clone with that
            // same comparer.
            if (prototype.Data == null) { data = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase); }
            else { data = prototype.Data.Clone(StringComparer.InvariantCultureIgnoreCase, true); }
            Instance.WriteDictionary(prototype, data, prototype.GetType());

            return new Event(prototype.EventName, prototype.ClientId, data);
        }

        [NotNull]
        public static TPrototype Parse<TPrototype>([NotNull]Event @event)
            where TPrototype : EventPrototype, new()
        {
            // Same as TryParse, but hands back the parsed prototype through Value.
            return TryParse<TPrototype>(@event).Value;
        }

        public static MethodResult<TPrototype> TryParse<TPrototype>([NotNull]Event @event)
            where TPrototype : EventPrototype, new()
        {
            if(@event == null) { throw new ArgumentNullException("event"); }
            // ClientId and Data are set here because ShouldExcludeProperty names them for
            // exclusion; the remaining properties are read from the event's Data.
            var prototype = new TPrototype
            {
                ClientId = @event.ClientId,
                Data = @event.Data.Clone(),
            };
            TPrototype newPrototype = prototype;
            object objectToWrite = newPrototype;
            return Instance.TryReadDictionary(@event.Data, ref objectToWrite, typeof(TPrototype)).Select(newPrototype);
        }

        protected override bool ShouldExcludeProperty(PropertyInfo property)
        {
            // Overrides is used so that derived prototypes that override ClientId, EventName or
            // Data are matched as well.
            return property.Overrides(EventPrototype.ClientId_PropertyInfo) ||
                   property.Overrides(EventPrototype.EventName_PropertyInfo) ||
                   property.Overrides(EventPrototype.Data_PropertyInfo) ||
                   property.IsDefined(typeof(IgnoreAttribute), true);
        }

        protected override bool ShouldIgnoreGet(PropertyInfo property)
        {
            return property.IsDefined(typeof(IgnoreGetAttribute), true);
        }

        protected override bool ShouldIgnoreSet(PropertyInfo property)
        {
            return property.IsDefined(typeof(IgnoreSetAttribute), true);
        }

        internal static IDictionary<string, object> EnsureCIComparer(IDictionary<string, object> data)
        {
            var asDictionary = data as Dictionary<string, object>;
            // The same instance is returned only for a Dictionary using exactly
            // StringComparer.InvariantCultureIgnoreCase. A Dictionary with another comparer, or
            // any other IDictionary such as a read-only wrapper, is cloned with that comparer.
            if(asDictionary != null && Equals(asDictionary.Comparer, StringComparer.InvariantCultureIgnoreCase))
            {
                return asDictionary;
            }
            return data.Clone(StringComparer.InvariantCultureIgnoreCase, true);
        }
    }
}
