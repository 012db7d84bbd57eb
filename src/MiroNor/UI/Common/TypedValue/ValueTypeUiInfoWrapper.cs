/*
 * Adapts a typed UI description for one value type to the non-generic IValueTypeUiInfo, so callers
 * can handle every supported type through object-typed calls. Each constructor overload captures
 * the wrapped instance in three delegates that cast the incoming value to the wrapped type and
 * forward to it. The public members only invoke those delegates, so there is no branching on type
 * at call time. The compiler picks the overload from the static type of the argument, and that
 * choice fixes the target type for the wrapper's whole life.
 */
namespace MiroNor.UI.Common.TypedValue
{
    using System;
    using System.Xml.Linq;
    using MiroNor.Common.Location;
    using MiroNor.Common.Parameters;
    using MiroNor.Common.Text;
    using MiroNor.UI.Common.Dialog;

    internal sealed class ValueTypeUiInfoWrapper : IValueTypeUiInfo
    {
        /// <summary>
        /// Read on each access rather than copied, so DisplayName always reflects the wrapped
        /// instance's current value.
        /// </summary>
        private readonly Func<MultiLingualText> _getDisplayName;

        /// <summary>
        /// Casts the TypedValue to the specific TypedValue&lt;T&gt; of the chosen overload. If the
        /// runtime type does not match, the cast throws InvalidCastException when the dialog is
        /// requested, not when the wrapper is built.
        /// </summary>
        private readonly Func<object, IDialog> _createInputDialog;

        /// <summary>
        /// Casts or unboxes the object to the wrapped type before formatting. For reference-type
        /// overloads such as string, byte[] or XElement, null passes through to the wrapped
        /// instance.
        /// </summary>
        private readonly Func<object, string> _getDisplayValue;

        /// <summary>
        /// Every overload follows the same three-step pattern: copy ValueTypeInfo once, then build
        /// the three forwarding lambdas over the captured wrapped instance.
        /// </summary>
        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<string> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<string>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((string)v);
        }

        /// <summary>
        /// This is an unboxing cast, so it needs a boxed int exactly. For example,
        /// GetDisplayValue(5L) throws InvalidCastException because a boxed long cannot be unboxed
        /// as int. A null value throws NullReferenceException. The same holds for the other
        /// value-type overloads (Guid, bool, char, DateTime, decimal, long, TimeSpan).
        /// </summary>
        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<int> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<int>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((int)v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<Guid> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<Guid>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((Guid)v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<LocationInfo> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<LocationInfo>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((LocationInfo)v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<Collection> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<Collection>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((Collection)v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<Dictionary> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<Dictionary>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((Dictionary)v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<Parameter> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<Parameter>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((Parameter)v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<RecurrenceInfo> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<RecurrenceInfo>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((RecurrenceInfo)v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<bool> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<bool>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((bool)v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<byte[]> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<byte[]>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((byte[])v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<char> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<char>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((char)v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<DateTime> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<DateTime>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((DateTime)v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<decimal> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<decimal>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((decimal)v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<long> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<long>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((long)v);
        }

        /// <summary>
        /// The display delegate passes the object straight through with no cast, so this overload
        /// accepts any value, including null, for formatting. The dialog delegate still casts to
        /// TypedValue&lt;object&gt;.
        /// </summary>
        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<object> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<object>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue(v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<TimeSpan> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<TimeSpan>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((TimeSpan)v);
        }

        public ValueTypeUiInfoWrapper(IValueTypeUiInfo<XElement> wrapped)
        {
            ValueTypeInfo = wrapped.ValueTypeInfo;
            _getDisplayName = () => wrapped.DisplayName;
            _createInputDialog = v => wrapped.CreateInputDialog((TypedValue<XElement>)v);
            _getDisplayValue = v => wrapped.GetDisplayValue((XElement)v);
        }

        /// <summary>
        /// Unlike DisplayName, this is captured once in the constructor, so later changes on the
        /// wrapped instance are not seen here.
        /// </summary>
        public IValueTypeInfo ValueTypeInfo { get; }

        public MultiLingualText DisplayName => _getDisplayName();

        /// <summary>
        /// Fails with InvalidCastException if value is not the TypedValue&lt;T&gt; matching the
        /// constructor that built this wrapper.
        /// </summary>
        public IDialog CreateInputDialog(TypedValue value) => _createInputDialog(value);

        /// <summary>
        /// May throw on a mismatched or null value, depending on the overload used at construction
        /// (see the field comment above).
        /// </summary>
        public string GetDisplayValue(object value) => _getDisplayValue(value);
    }
}
