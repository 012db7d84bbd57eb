/*
 * Combinable bit flags for editor options; None means no option is set.
 */
namespace MiroNor.UI.Common.Dialog
{
    [System.Flags]
    public enum EditorFlags
    {
        None = 0,
        EnforceValidity = 1 << 0,
        AllowSpellCheck = 1 << 1,
        IsReadOnly = 1 << 2
    }
}
