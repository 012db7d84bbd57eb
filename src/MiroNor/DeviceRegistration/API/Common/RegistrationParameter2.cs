/*
 * Registration parameter that keeps its value as a TypedValue. GetParametersAsync returns this
 * type, whereas AddOrUpdateParametersAsync accepts the text-valued RegistrationParameter.
 */
using System.Runtime.Serialization;
using MiroNor.Common.Parameters;
using MiroNor.DeviceRegistration.Common.Model;

namespace MiroNor.DeviceRegistration.API.Common
{
    [DataContract(Namespace = "")]
    public sealed class RegistrationParameter2 : IRegistrationParameter
    {
        [DataMember] public string Name { get; set; }

        [DataMember] public ValueTypes ValueType { get; set; }

        [DataMember] public TypedValue ParameterValue { get; set; }
    }
}
