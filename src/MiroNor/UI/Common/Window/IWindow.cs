/*
 * A window with a header and content. Close defaults to DialogResult.Abort, as IDialog.Close does.
 */
using MiroNor.UI.Common.Dialog;

namespace MiroNor.UI.Common.Window
{
    public interface IWindow
    {
        string Header { get; }

        object Content { get; }

        void Close(DialogResult result = DialogResult.Abort);
    }
}
