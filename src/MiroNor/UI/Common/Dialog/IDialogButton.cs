using MiroNor.UI.Common.Command;
using MiroNor.UI.Common.Drawing;

namespace MiroNor.UI.Common.Dialog
{
    /// <summary>
    /// Describes a <see cref="IDialog"/> button.
    /// </summary>
    public interface IDialogButton
    {
        /// <summary>
        /// Gets the button caption.
        /// </summary>
        string Caption { get; }

        /// <summary>
        /// Has no nullability annotation, unlike IDialog.Icon, so the contract says nothing about
        /// null here.
        /// </summary>
        IGeometry Icon { get; }

        /// <summary>
        /// Gets the command that is execute when the button is clicked.
        /// </summary>
        IAsyncCommand Command { get; }

        /// <summary>
        /// Gets a value indicating whether the button is a default button.
        /// </summary>
        bool IsDefault { get; }

        /// <summary>
        /// Gets the <see cref="DialogResult"/> for this button.
        /// </summary>
        DialogResult DialogResult { get; }
    }
}
