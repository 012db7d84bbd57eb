/*
 * The typed version of IValueTypeUiInfo. Its dialog and display methods take TStorageType values,
 * and it does not inherit the untyped interface.
 */
using MiroNor.Common.Parameters;
using MiroNor.Common.Text;
using MiroNor.UI.Common.Dialog;

namespace MiroNor.UI.Common.TypedValue
{
    public interface IValueTypeUiInfo<TStorageType>
    {
        IValueTypeInfo ValueTypeInfo { get; }

        MultiLingualText DisplayName { get; }

        IDialog CreateInputDialog(MiroNor.Common.Parameters.TypedValue<TStorageType> value);

        string GetDisplayValue(TStorageType value);
    }
}
