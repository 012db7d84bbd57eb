using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Dialog
{
    public interface IDialogWithContent : IDialog
    {
        /// <summary>
        /// Typed as object, not IGeometry like IDialog.Icon, and may be null.
        /// </summary>
        [CanBeNull]
        object ContentIcon { get; set; }

        /// <summary>
        /// Gets or sets the dialog content.
        /// </summary>
        /// <remarks> This can be a GUI representation of the object - i.e. a ViewModel.</remarks>
        [NotNull]
        object Content { get; set; }
    }
}
