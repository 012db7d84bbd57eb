/*
 * Checks that ValueTypeUiInfoFactory gives each value type a helper that opens an input dialog
 * through the dialog feature. When that dialog closes with OK, the helper parses Response and
 * writes the result into the TypedValue. Dialogs are closed by calling Close directly, so the
 * result handling runs without any UI.
 */
using MiroNor.Common.Parameters;
using MiroNor.UI.Common.Dialog;
using MiroNor.UI.Common.TypedValue;
using Xunit;

namespace MiroNor.Tests.UI
{
    public class TypedValueUiTests
    {
        [Fact]
        public void InputDialogShowsTheValueAndTakesParsedInputOnOk()
        {
            var dialogs = new FakeDialogFeature();
            var ui = new ValueTypeUiInfoFactory(dialogs).For(ValueTypes.Int32);
            var value = TypedValue.New(ValueTypes.Int32, 5);

            var dialog = ui.CreateInputDialog(value);
            Assert.Same(dialogs.LastInput, dialog);
            // The default response is the display text of the current value.
            Assert.Equal("5", dialogs.LastInput.DefaultResponse);

            dialogs.LastInput.Response = "42";
            // Cancel leaves the value alone. The same dialog is then closed with OK, so one dialog
            // must handle repeated Close calls.
            dialog.Close(DialogResult.Cancel);
            Assert.Equal(5, value.Value); // cancelled: unchanged
            dialog.Close(DialogResult.OK);
            Assert.Equal(42, value.Value);
            Assert.Equal("42", ui.GetDisplayValue(value.Value));
        }

        /// <summary>
        /// Each row gives the type, the typed text and the expected display after OK. 9000000000
        /// exceeds the Int32 range, so Integer must hold larger values. XML is reformatted with
        /// double quotes and a space before "/&gt;".
        /// </summary>
        [Theory]
        [InlineData(ValueTypes.Integer, "9000000000", "9000000000")]
        [InlineData(ValueTypes.Integer, "nine", "0")] // unparsable input keeps the value
        [InlineData(ValueTypes.Boolean, "True", "True")]
        [InlineData(ValueTypes.Guid, "6f9619ff-8b86-d011-b42d-00c04fc964ff", "6f9619ff-8b86-d011-b42d-00c04fc964ff")]
        [InlineData(ValueTypes.Binary, "AQID", "AQID")]
        [InlineData(ValueTypes.Xml, "<a b='1'/>", "<a b=\"1\" />")]
        public void EachStorageTypeParsesItsOwnInput(ValueTypes type, string input, string shown)
        {
            var dialogs = new FakeDialogFeature();
            var ui = new ValueTypeUiInfoFactory(dialogs).For(type);
            var value = TypedValue.New(type);
            if (type == ValueTypes.Binary)
                value.Value = new byte[0];

            ui.CreateInputDialog(value);
            dialogs.LastInput.Response = input;
            dialogs.LastInput.Close(DialogResult.OK);

            Assert.Equal(shown, ui.GetDisplayValue(value.Value));
        }
    }
}
