/*
 * default(WindowStartupLocation) is Manual, because Manual has the value 0.
 */
namespace MiroNor.UI.Common.Window
{
    public enum WindowStartupLocation
    {
        Manual = 0,
        CenterScreen = 1,
        CenterOwner = 2
    }
}
