/*
 * Gives every supported storage type a plain text-entry input dialog and a ToString-style display
 * string, and the factory uses it when no type-specific UI info has been registered. Each explicit
 * interface member calls the shared input-dialog helper and pre-fills the dialog with the current
 * value as text. On OK it converts the response back into the TypedValue, and a failed conversion
 * leaves the value as it was. Collection, Dictionary, Parameter and RecurrenceInfo get a dialog
 * that ignores the response and is pre-filled with a not-supported message.
 */
using MiroNor.Common.Location;
using MiroNor.Common.Parameters;
using MiroNor.UI.Common.Dialog;
using MiroNor.UI.Common.Resources;
using System;
using System.Xml.Linq;

namespace MiroNor.UI.Common.TypedValue
{
    /// <summary>
    /// One instance serves a single value type, and its storage type decides which of these
    /// interface views callers reach through a cast.
    /// </summary>
    public sealed class FallbackValueTypeUiInfo
        : IValueTypeUiInfo<string>,
          IValueTypeUiInfo<Guid>,
          IValueTypeUiInfo<int>,
          IValueTypeUiInfo<LocationInfo>,
          IValueTypeUiInfo<Collection>,
          IValueTypeUiInfo<Dictionary>,
          IValueTypeUiInfo<Parameter>,
          IValueTypeUiInfo<RecurrenceInfo>,
          IValueTypeUiInfo<bool>,
          IValueTypeUiInfo<byte[]>,
          IValueTypeUiInfo<DateTime>,
          IValueTypeUiInfo<char>,
          IValueTypeUiInfo<decimal>,
          IValueTypeUiInfo<long>,
          IValueTypeUiInfo<object>,
          IValueTypeUiInfo<TimeSpan>,
          IValueTypeUiInfo<XElement>
    {
        private readonly IDialogFeature _dialogFeature;

        public IValueTypeInfo ValueTypeInfo { get; }

        /// <summary>
        /// Looked up on every access from the static cache in ValueTypeNameFactory, keyed by the
        /// type of the wrapped value type info.
        /// </summary>
        public MiroNor.Common.Text.MultiLingualText DisplayName => ValueTypeNameFactory.GetOrAddDisplayName(ValueTypeInfo.Type);

        public FallbackValueTypeUiInfo(IValueTypeInfo valueTypeInfo, IDialogFeature dialogFeature)
        {
            ValueTypeInfo = valueTypeInfo;
            _dialogFeature = dialogFeature;
        }

        /// <summary>
        /// Builds an informational alert whose body is the unsupported-type text with the type's
        /// short name appended.
        /// </summary>
        private IDialog CreateDialog(Type type) => _dialogFeature.NewAlert(
            Strings.TypedValue_UnsupportedTypeHeader,
            Strings.TypedValue_UnsupportedTypeContent + type.Name,
            AlertTypes.Informational);

        /// <summary>
        /// The handler runs only when the dialog closes with OK, so Cancel or any other result
        /// leaves the edited value untouched. The response is read at close time, not when the
        /// dialog is created.
        /// </summary>
        private IDialogWithInput CreateDialog(Action<string> handleInput)
        {
            var dialog = _dialogFeature.NewInput(
                Strings.TypedValue_DefaultInputDialogHeader,
                Strings.TypedValue_DefaultInputDialogContent);
            dialog.Closed += (dr) =>
            {
                if (dr == DialogResult.OK)
                {
                    handleInput(dialog.Response);
                }
            };
            return dialog;
        }

        /// <summary>
        /// Strings are stored exactly as typed, and a null current value is shown as an empty box.
        /// </summary>
        IDialog IValueTypeUiInfo<string>.CreateInputDialog(TypedValue<string> value) =>
            CreateDialog(val => value.Value = val).WithDefaultResponse(value.Value ?? "");
        string IValueTypeUiInfo<string>.GetDisplayValue(string value) => value;

        /// <summary>
        /// If parsing fails the lambda assigns the current value back to itself, so entering "12a"
        /// over 5 leaves 5.
        /// </summary>
        IDialog IValueTypeUiInfo<int>.CreateInputDialog(TypedValue<int> value) =>
            CreateDialog(val => value.Value = int.TryParse(val, out int num) ? num : value.Value).WithDefaultResponse(value.Value.ToString() ?? "");
        string IValueTypeUiInfo<int>.GetDisplayValue(int value) => value.ToString();

        IDialog IValueTypeUiInfo<Guid>.CreateInputDialog(TypedValue<Guid> value) =>
            CreateDialog(val => value.Value = Guid.TryParse(val, out Guid num) ? num : value.Value).WithDefaultResponse(value.Value.ToString() ?? "");
        string IValueTypeUiInfo<Guid>.GetDisplayValue(Guid value) => value.ToString();

        /// <summary>
        /// The current value may be null here, which gives an empty default instead of a
        /// NullReferenceException.
        /// </summary>
        IDialog IValueTypeUiInfo<LocationInfo>.CreateInputDialog(TypedValue<LocationInfo> value) =>
            CreateDialog(val => value.Value = LocationInfo.TryParse(val, out LocationInfo loc) ? loc : value.Value).WithDefaultResponse(value.Value?.ToString() ?? "");
        string IValueTypeUiInfo<LocationInfo>.GetDisplayValue(LocationInfo value) => value.ToString();

        IDialog IValueTypeUiInfo<Collection>.CreateInputDialog(TypedValue<Collection> value) =>
            CreateDialog(val => { }).WithDefaultResponse(Strings.FallbackValueTypeHelper_NotSupported);
        string IValueTypeUiInfo<Collection>.GetDisplayValue(Collection value) => value.ToString();

        IDialog IValueTypeUiInfo<Dictionary>.CreateInputDialog(TypedValue<Dictionary> value) =>
            CreateDialog(val => { }).WithDefaultResponse(Strings.FallbackValueTypeHelper_NotSupported);
        string IValueTypeUiInfo<Dictionary>.GetDisplayValue(Dictionary value) => value.ToString();

        IDialog IValueTypeUiInfo<Parameter>.CreateInputDialog(TypedValue<Parameter> value) =>
            CreateDialog(val => { }).WithDefaultResponse(Strings.FallbackValueTypeHelper_NotSupported);
        string IValueTypeUiInfo<Parameter>.GetDisplayValue(Parameter value) => value.ToString();

        IDialog IValueTypeUiInfo<RecurrenceInfo>.CreateInputDialog(TypedValue<RecurrenceInfo> value) =>
            CreateDialog(val => { }).WithDefaultResponse(Strings.FallbackValueTypeHelper_NotSupported);
        string IValueTypeUiInfo<RecurrenceInfo>.GetDisplayValue(RecurrenceInfo value) => value.ToString();

        IDialog IValueTypeUiInfo<bool>.CreateInputDialog(TypedValue<bool> value) =>
            CreateDialog(val => value.Value = bool.TryParse(val, out bool num) ? num : value.Value).WithDefaultResponse(value.Value.ToString() ?? "");
        string IValueTypeUiInfo<bool>.GetDisplayValue(bool value) => value.ToString();

        /// <summary>
        /// The value is edited as Base64 text. "AQI=" becomes the bytes {1, 2}, invalid Base64
        /// throws a FormatException that is swallowed, and a null array shows an empty box.
        /// </summary>
        IDialog IValueTypeUiInfo<byte[]>.CreateInputDialog(TypedValue<byte[]> value) =>
            CreateDialog(val => { try { value.Value = Convert.FromBase64String(val); } catch { } }).WithDefaultResponse(value.Value != null ? Convert.ToBase64String(value.Value) : "");
        string IValueTypeUiInfo<byte[]>.GetDisplayValue(byte[] value) => Convert.ToBase64String(value);

        /// <summary>
        /// DateTime.TryParse and ToString without a culture both use the current culture, so the
        /// prefilled text parses back on the same machine.
        /// </summary>
        IDialog IValueTypeUiInfo<DateTime>.CreateInputDialog(TypedValue<DateTime> value) =>
            CreateDialog(val => value.Value = DateTime.TryParse(val, out DateTime num) ? num : value.Value).WithDefaultResponse(value.Value.ToString());
        string IValueTypeUiInfo<DateTime>.GetDisplayValue(DateTime value) => value.ToString();

        IDialog IValueTypeUiInfo<char>.CreateInputDialog(TypedValue<char> value) =>
            CreateDialog(val => value.Value = val.Length > 0 ? val[0] : value.Value).WithDefaultResponse(value.Value.ToString());
        string IValueTypeUiInfo<char>.GetDisplayValue(char value) => value.ToString();

        IDialog IValueTypeUiInfo<decimal>.CreateInputDialog(TypedValue<decimal> value) =>
            CreateDialog(val => value.Value = decimal.TryParse(val, out decimal num) ? num : value.Value).WithDefaultResponse(value.Value.ToString());
        string IValueTypeUiInfo<decimal>.GetDisplayValue(decimal value) => value.ToString();

        IDialog IValueTypeUiInfo<long>.CreateInputDialog(TypedValue<long> value) =>
            CreateDialog(val => value.Value = long.TryParse(val, out long num) ? num : value.Value).WithDefaultResponse(value.Value.ToString());
        string IValueTypeUiInfo<long>.GetDisplayValue(long value) => value.ToString();

        IDialog IValueTypeUiInfo<object>.CreateInputDialog(TypedValue<object> value) =>
            CreateDialog(val => value.Value = val).WithDefaultResponse(value.Value?.ToString() ?? "");
        string IValueTypeUiInfo<object>.GetDisplayValue(object value) => value.ToString();

        IDialog IValueTypeUiInfo<TimeSpan>.CreateInputDialog(TypedValue<TimeSpan> value) =>
            CreateDialog(val => value.Value = TimeSpan.TryParse(val, out TimeSpan num) ? num : value.Value).WithDefaultResponse(value.Value.ToString());
        string IValueTypeUiInfo<TimeSpan>.GetDisplayValue(TimeSpan value) => value.ToString();

        IDialog IValueTypeUiInfo<XElement>.CreateInputDialog(TypedValue<XElement> value) =>
            CreateDialog(val => { try { value.Value = XElement.Parse(val); } catch (Exception) { } }).WithDefaultResponse(value.Value?.ToString() ?? "");
        string IValueTypeUiInfo<XElement>.GetDisplayValue(XElement value) => value.ToString();
    }
}
