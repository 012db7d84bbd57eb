/*
 * default(WindowState) is Normal, because Normal has the value 0.
 */
namespace MiroNor.UI.Common.Window
{
    public enum WindowState
    {
        Normal = 0,
        Minimized = 1,
        Maximized = 2
    }
}
