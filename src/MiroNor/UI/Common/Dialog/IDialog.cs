using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.UI.Common.Command;
using MiroNor.UI.Common.Drawing;
using MiroNor.UI.Common.Window;

namespace MiroNor.UI.Common.Dialog
{
    /// <summary>
    /// Base class for all dialog windows.
    /// </summary>
    /// <remarks> The actual <see cref="DialogResult"/> is propagated via <see cref="Closed"/> event.
    /// </remarks>
    public interface IDialog : IWindow
    {
        /// <summary>
        /// Never null, so callers may read it without a check.
        /// </summary>
        [NotNull]
        WindowConfigurationBase Configuration { get; }

        /// <summary>
        /// May be null; check before drawing it. IDialogWithContent.ContentIcon is a separate icon.
        /// </summary>
        [CanBeNull]
        IGeometry Icon { get; set; }

        /// <summary>
        /// Gets or sets the dialog header.
        /// </summary>
        [NotNull]
        string Header { get; set; }

        /// <summary>
        /// Displays the dialog and invokes the continueAction when the dialog has been closed.
        /// </summary>
        Task<DialogResult> Show(Action<DialogResult> continueAction = null);

        /// <summary>
        /// Without an argument the dialog closes with DialogResult.Abort, the same default as
        /// IWindow.Close.
        /// </summary>
        void Close(DialogResult result = DialogResult.Abort);

        /// <summary>
        /// Event that is raised when the dialog has been closed. Passes the <see cref="DialogResult"/>.
        /// </summary>
        event Action<DialogResult> Closed;

        /// <summary>
        /// Carries no arguments, unlike Closed, which passes the DialogResult.
        /// </summary>
        event Action Loaded;
    }
}
