/*
 * Options for a two-button confirmation dialog, read by DialogFeatureBase.ShowConfirmation. The
 * shorter constructors chain into the full one and fill in the standard header, the OK and Cancel
 * captions, or a no-op negative action. The full constructor rejects blank captions and null
 * actions, and the base class checks the title and message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Resources;

namespace MiroNor.Common.Interfaces.Dialogs
{
    public sealed class ConfirmationDialogOptions : DialogOptions
    {
        /// <summary>
        /// Uses the standard confirmation header as the title.
        /// </summary>
        public ConfirmationDialogOptions([NotNull] string message, Func<Task> positiveButtonAction, CancellationToken cancellationToken = default(CancellationToken))
            : this(FrameworkStrings.Header_Confirmation, message, positiveButtonAction, cancellationToken)
        {
        }

        /// <summary>
        /// The buttons are labelled OK and Cancel. Cancel runs an already-completed task, so
        /// pressing it just closes the dialog.
        /// </summary>
        public ConfirmationDialogOptions([NotNull] string title, [NotNull] string message, Func<Task> positiveButtonAction, CancellationToken cancellationToken = default(CancellationToken))
            : this(title, message, FrameworkStrings.Ok, positiveButtonAction, FrameworkStrings.Cancel, () => Task.CompletedTask, cancellationToken)
        {
        }

        /// <summary>
        /// Custom captions and actions under the standard confirmation header.
        /// </summary>
        public ConfirmationDialogOptions([NotNull] string message, [NotNull] string positiveButtonCaption, [NotNull] Func<Task> positiveButtonAction, [NotNull] string negativeButtonCaption, [NotNull] Func<Task> negativeButtonAction, CancellationToken cancellationToken = default(CancellationToken))
            : this(FrameworkStrings.Header_Confirmation, message, positiveButtonCaption, positiveButtonAction, negativeButtonCaption, negativeButtonAction, cancellationToken)
        {
        }

        /// <summary>
        /// A blank caption throws ArgumentNullException, not ArgumentException, and so does a null
        /// action.
        /// </summary>
        public ConfirmationDialogOptions([NotNull] string title, [NotNull] string message,
            [NotNull] string positiveButtonCaption, [NotNull] Func<Task> positiveButtonAction,
            [NotNull] string negativeButtonCaption, [NotNull] Func<Task> negativeButtonAction, CancellationToken cancellationToken = default(CancellationToken))
            : base(title, message, cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(positiveButtonCaption))
                throw new ArgumentNullException(nameof(positiveButtonCaption));
            if (positiveButtonAction == null)
                throw new ArgumentNullException(nameof(positiveButtonAction));
            if (string.IsNullOrWhiteSpace(negativeButtonCaption))
                throw new ArgumentNullException(nameof(negativeButtonCaption));
            if (negativeButtonAction == null)
                throw new ArgumentNullException(nameof(negativeButtonAction));

            PositiveButtonCaption = positiveButtonCaption;
            PositiveButtonAction = positiveButtonAction;
            NegativeButtonCaption = negativeButtonCaption;
            NegativeButtonAction = negativeButtonAction;
        }

        [NotNull]
        public string PositiveButtonCaption { get; }
        [NotNull]
        public Func<Task> PositiveButtonAction { get; }

        [NotNull]
        public string NegativeButtonCaption { get; }
        [NotNull]
        public Func<Task> NegativeButtonAction { get; }
    }
}
