/*
 * Display data for an item: an optional icon, a display name that is never null, and an optional
 * description.
 */
using MiroNor.Common.Annotations;
using MiroNor.UI.Common.Drawing;

namespace MiroNor.UI.Common.ViewModel
{
    public interface IDisplayInfo
    {
        [CanBeNull]
        IGeometry Icon { get; }

        [NotNull]
        string DisplayName { get; }

        [CanBeNull]
        string Description { get; }
    }
}
