/*
 * Registration parameter whose value travels as text next to its declared ValueType. Only the
 * constructors set the properties, or a serializer can through the private setters and the private
 * parameterless constructor.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.DeviceRegistration.API.Common
{
    [RefactorIdea(Description = new[] { "Replace ValueType and StringValue with Value as NB TypedValue (And merge with RegParam2)" })]
    [RefactorRisk("Do this refactor the API will not be backward compatible")]
    [DataContract(Namespace = "")]
    public sealed class RegistrationParameter
    {
        public RegistrationParameter([NotNull] string name, ValueTypes valueType, string stringValue)
        {
            Name = name;
            ValueType = valueType;
            StringValue = stringValue;
        }

        // Formats value.Value with the invariant culture, so a double 1.5 becomes "1.5" on any
        // machine, and a null value becomes an empty string.
        public RegistrationParameter([NotNull] string name, [NotNull] TypedValue value)
            : this(name, value.Type, string.Format(CultureInfo.InvariantCulture, "{0}", value.Value))
        {
        }

        private RegistrationParameter()
        {
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public ValueTypes ValueType { get; private set; }

        [DataMember]
        public string StringValue { get; private set; }
    }
}
