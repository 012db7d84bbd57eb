/*
 * Gives access to the platform UI element, which must be a reference type.
 */
namespace MiroNor.UI.Common.Window
{
    public interface IWindowService<TPlatformUiElement> where TPlatformUiElement : class
    {
        TPlatformUiElement Control { get; }
    }
}
