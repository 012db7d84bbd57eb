/*
 * Alert severity levels with explicit values 0 to 2.
 */
namespace MiroNor.UI.Common.Dialog
{
    public enum AlertTypes
    {
        Informational = 0,
        Warning = 1,
        Error = 2
    }
}
