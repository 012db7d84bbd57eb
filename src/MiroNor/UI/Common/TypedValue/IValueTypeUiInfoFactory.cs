/*
 * Registers UI descriptions for each value type and looks them up. Registration uses only the
 * generic form, and lookups come in both a typed and an untyped form.
 */
using MiroNor.Common.Parameters;

namespace MiroNor.UI.Common.TypedValue
{
    public interface IValueTypeUiInfoFactory
    {
        IValueTypeUiInfo<TStorageType> For<TStorageType>(ValueTypes valueType);
        IValueTypeUiInfo For(ValueTypes valueType);
        void RegisterValueType<TStorageType>(ValueTypes valueType, IValueTypeUiInfo<TStorageType> valueTypeUiInfo);
    }
}
