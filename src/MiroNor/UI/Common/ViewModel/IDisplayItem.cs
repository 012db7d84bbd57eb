/*
 * Adds an optional Value to the display data.
 */
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.ViewModel
{
    public interface IDisplayItem : IDisplayInfo
    {
        [CanBeNull]
        object Value { get; }
    }
}
