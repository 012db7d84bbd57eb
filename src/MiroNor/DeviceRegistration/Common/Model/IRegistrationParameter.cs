/*
 * Describes one named registration parameter, holding its value as a TypedValue together with a
 * declared ValueTypes kind.
 */
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.DeviceRegistration.Common.Model
{
    public interface IRegistrationParameter
    {
        [NotNull] string Name { get; }
        ValueTypes ValueType { get; }
        [NotNull] TypedValue ParameterValue { get; }
    }
}
