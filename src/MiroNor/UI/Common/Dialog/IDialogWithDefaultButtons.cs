/*
 * Describes a dialog built from four standard buttons: Ok, Yes, No and Cancel. Each one has its
 * own caption text, command and visibility flag. The inherited Buttons sequence stays read-only
 * here.
 */
using MiroNor.Common.Annotations;
using MiroNor.UI.Common.Command;

namespace MiroNor.UI.Common.Dialog
{
    public interface IDialogWithDefaultButtons : IDialogWithButtons
    {
        [CanBeNull]
        string OkButtonContent { get; set; }

        [CanBeNull]
        string YesButtonContent { get; set; }

        [CanBeNull]
        string NoButtonContent { get; set; }

        [CanBeNull]
        string CancelButtonContent { get; set; }

        [CanBeNull]
        IAsyncCommand OkButtonCommand { get; set; }

        [CanBeNull]
        IAsyncCommand YesButtonCommand { get; set; }

        [CanBeNull]
        IAsyncCommand NoButtonCommand { get; set; }

        [CanBeNull]
        IAsyncCommand CancelButtonCommand { get; set; }

        /// <summary>
        /// The Show flags are separate from the captions and commands, so a caption or command can
        /// be set on a button that stays hidden.
        /// </summary>
        bool ShowOkButton { get; set; }

        bool ShowYesButton { get; set; }

        bool ShowNoButton { get; set; }

        bool ShowCancelButton { get; set; }
    }
}
