/*
 * Describes an alert dialog with one close button. Title, message and the optional cancellation
 * token go to the base options; the button gets the localized OK caption and an asynchronous
 * action to run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Resources;

namespace MiroNor.Common.Interfaces.Dialogs
{
    public sealed class AlertDialogOptions : DialogOptions
    {
        public AlertDialogOptions([NotNull] string title, [NotNull] string message, [NotNull] Func<Task> closeButtonAction, CancellationToken cancellationToken = default(CancellationToken))
            : base(title, message, cancellationToken)
        {
            CloseButtonCaption = FrameworkStrings.Ok;
            // A missing action fails here, at construction, rather than later when the button is
            // pressed.
            CloseButtonAction = closeButtonAction ?? throw new ArgumentNullException(nameof(closeButtonAction));
        }

        [NotNull]
        public string CloseButtonCaption { get; }
        [NotNull]
        public Func<Task> CloseButtonAction { get; }
    }
}
