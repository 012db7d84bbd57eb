/*
 * Base class for showing confirmation and alert dialogs. It validates the options and links a
 * cancellation source to the caller's token. It then hands captions and button handlers to the
 * abstract platform methods. Each button handler logs the press and runs the caller's async
 * action. When that action finishes, OnButtonActionFinished logs how it ended and cancels the
 * linked source, which is the signal the platform receives to close the dialog. A per-dialog Guid
 * tags every log line so that all the entries from one dialog can be matched up.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Interfaces.Dialogs;
using MiroNor.Common.Log;

namespace MiroNor.Common.Dialogs
{
    public abstract class DialogFeatureBase : IDialogFeature
    {
        private readonly ILogging _logging;

        protected DialogFeatureBase([NotNull] ILogging logging)
        {
            _logging = logging ?? throw new ArgumentNullException(nameof(logging));
        }
        public void ShowConfirmation([NotNull] ConfirmationDialogOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            // The linked source fires when the caller cancels or when a button action finishes.
            // The platform method watches one token for both cases.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(options.CancellationToken);
            var ct = cts.Token;
            // The source is disposed when the token is cancelled, whichever side triggers it.
            ct.Register(cts.Dispose); // dispose when cancelled
            // Identifies this dialog instance in every log line it produces.
            var instanceId = Guid.NewGuid();
            this.ShowConfirmationAsync(
                instanceId,
                options.Title,
                options.Message,
                options.PositiveButtonCaption,
                (sender, args) =>
                {
                    _logging.Diagnostic($"[DialogFeature][{nameof(ShowConfirmation)}][{instanceId}] Pressed positive button ({options.PositiveButtonCaption}).");
                    // The dialog closes only after the async action completes, whether it
                    // succeeds, fails or is cancelled. A long-running action therefore keeps the
                    // dialog open.
                    options.PositiveButtonAction().ContinueWith(
                        t => this.OnButtonActionFinished(t, instanceId, cts, "Positive"));
                },
                options.NegativeButtonCaption,
                (sender, args) =>
                {
                    _logging.Diagnostic($"[DialogFeature][{nameof(ShowConfirmation)}][{instanceId}] Pressed negative button ({options.NegativeButtonCaption}).");
                    options.NegativeButtonAction().ContinueWith(
                        t => this.OnButtonActionFinished(t, instanceId, cts, "Negative"));
                },
                cts.Token).Touch();

        }

        public void ShowAlert([NotNull] AlertDialogOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            var cts = CancellationTokenSource.CreateLinkedTokenSource(options.CancellationToken);
            var ct = cts.Token;
            ct.Register(cts.Dispose); // dispose when cancelled
            var instanceId = Guid.NewGuid();
            this.ShowAlertAsync(
                instanceId,
                options.Title,
                options.Message,
                options.CloseButtonCaption,
                (sender, args) =>
                {
                    _logging.Diagnostic($"[DialogFeature][{nameof(ShowAlert)}][{instanceId}] Pressed close button ({options.CloseButtonCaption}).");
                    options.CloseButtonAction().ContinueWith(
                        t => this.OnButtonActionFinished(t, instanceId, cts, "Close"));
                },
                cts.Token).Touch();

        }

        /// <summary>
        /// Logs how a button action ended, then cancels the linked source. The platform
        /// implementation observes that token, which closes the dialog. A faulted action logs its
        /// inner exception's message, and a cancelled one logs a warning.
        /// </summary>
        private void OnButtonActionFinished(Task buttonActionTask, Guid instanceId, CancellationTokenSource cts, string buttonName)
        {
            if (buttonActionTask.IsFaulted)
            {
                string exceptionMessage = buttonActionTask.Exception?.InnerException?.GetDescriptiveMessage();
                _logging.Warning($"[DialogFeature][{nameof(OnButtonActionFinished)}][{instanceId}] {buttonName} action failed. Reason: {exceptionMessage}");
            }
            else if (buttonActionTask.IsCanceled)
            {
                _logging.Warning($"[DialogFeature][{nameof(OnButtonActionFinished)}][{instanceId}] {buttonName} action canceled.");
            }
            _logging.Diagnostic($"[DialogFeature][{nameof(OnButtonActionFinished)}][{instanceId}] {buttonName} action ended. Dispose dialog.");
            // Cancel runs the registered dispose callback. The explicit Dispose after it repeats
            // that disposal.
            cts.Cancel();
            cts.Dispose();
        }

        /// <summary>
        /// Implementations show the dialog, wire the handlers to its buttons, and close it when the
        /// token is cancelled.
        /// </summary>
        protected abstract Task ShowConfirmationAsync([NotNull] Guid instanceId, [NotNull] string title,
            [NotNull] string message,
            [NotNull] string positiveButtonCaption, [NotNull] EventHandler<EventArgs> positiveButtonAction,
            [NotNull] string negativeButtonCaption, [NotNull] EventHandler<EventArgs> negativeButtonAction,
            [NotNull] CancellationToken cancellation);

        protected abstract Task ShowAlertAsync([NotNull] Guid instanceId, [NotNull] string title,
            [NotNull] string message,
            [NotNull] string closeButtonCaption, [NotNull] EventHandler<EventArgs> closeButtonAction,
            [NotNull] CancellationToken cancellation);
    }
}
