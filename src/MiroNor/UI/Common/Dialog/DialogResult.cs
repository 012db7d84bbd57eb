/*
 * Possible dialog outcomes; None is the zero default.
 */
namespace MiroNor.UI.Common.Dialog
{
    public enum DialogResult
    {
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No
    }
}
