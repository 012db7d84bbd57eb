using System.Drawing;
using MiroNor.Common.Annotations;
using MiroNor.UI.Common.Drawing;
using MiroNor.Common.Text;

namespace MiroNor.UI.Common.ViewModel
{
    /// <summary>
    /// An item of a selection that carries a caption and tooltip, both represented as multi-lingual texts.
    /// </summary>
    /// <typeparam name="T">The value type of the item</typeparam>
    public sealed class DisplayItem<T> : IDisplayItem
    {
        /// <summary>
        /// Creates a new instance of <see cref="DisplayItem{T}"/> with defined <see cref="Value"/>, <see cref="Caption"/> and <see cref="Tooltip"/>.
        /// </summary>
        /// <param name="value">The value of the item.</param>
        /// <param name="caption">The user visible caption of the item.</param>
        /// <param name="tooltip">The user visible tooltip of the item.</param>
        public DisplayItem([CanBeNull] T value, [NotNull] MultiLingualText caption, [CanBeNull] MultiLingualText tooltip = null)
        {
            // Arguments are stored as given. The nullability attributes are annotations and are
            // not checked here.
            Value = value;
            Caption = caption;
            Tooltip = tooltip;
        }

        /// <summary>
        /// The value of the item.
        /// </summary>
        [CanBeNull]
        public T Value { get; }

        /// <summary>
        /// The user visible caption of the item, represented as a <see cref="MultiLingualText"/>.
        /// </summary>
        [NotNull]
        public MultiLingualText Caption { get; }

        /// <summary>
        /// The user visible tooltip of the item, represented as a <see cref="MultiLingualText"/>.
        /// </summary>
        [CanBeNull]
        public MultiLingualText Tooltip { get; }

        /// <summary>
        /// Exposes Value as object, so a value-type T is boxed on each read.
        /// </summary>
        object IDisplayItem.Value => Value;

        /// <summary>
        /// The display name comes from MultiLingualText's explicit conversion to string.
        /// </summary>
        string IDisplayInfo.DisplayName => (string)Caption;
        /// <summary>
        /// A missing tooltip yields a null description, not an empty string.
        /// </summary>
        string IDisplayInfo.Description => Tooltip?.Text;
        /// <summary>
        /// Display items never carry an icon.
        /// </summary>
        IGeometry IDisplayInfo.Icon => null;
    }
}
