/*
 * Shows confirmation and alert dialogs for the shared dialog base class. Each call builds a
 * themed, non-cancelable AlertDialog whose buttons forward to the given handlers, and it registers
 * the cancellation token to cancel and dispose that dialog. The dialog is created and shown on the
 * UI thread. The returned task is already complete, so callers learn the user's choice only
 * through the button handlers, not by awaiting. Each attempt and each shown dialog is logged with
 * the instance id so the two can be matched.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.View;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Dialogs;
using MiroNor.Common.Droid.Extensions;
using MiroNor.Common.Log;

namespace MiroNor.Common.Droid.Dialogs
{
    public sealed class DialogFeature : DialogFeatureBase
    {
        private readonly Context _context;
        [NotNull] private readonly IUIThread _uiThread;
        [NotNull] private readonly ILogging _logging;

        public DialogFeature([NotNull] Context context, [NotNull] IUIThread uiThread, [NotNull] ILogging logging) : base(logging)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _uiThread = uiThread ?? throw new ArgumentNullException(nameof(uiThread));
            _logging = logging ?? throw new ArgumentNullException(nameof(logging));
        }

        protected override Task ShowConfirmationAsync([NotNull] Guid instanceId, [NotNull] string title, [NotNull] string message, [NotNull] string positiveButtonCaption,
            [NotNull] EventHandler<EventArgs> positiveButtonAction, [NotNull] string negativeButtonCaption, [NotNull] EventHandler<EventArgs> negativeButtonAction,
            [NotNull] CancellationToken cancellation)
        {
            // Assigned by the UI-thread action below; the cancellation callback reads this same
            // captured variable.
            AlertDialog dialog = null;

            // Wraps the given context so the dialog gets the dialog theme without changing the
            // original context.
            var contextThemeWrapper = new ContextThemeWrapper(_context, Resource.Style.MainTheme_Dialog);

            // SetCancelable(false) leaves the buttons or the token as the only ways to close the
            // dialog.
            var builder = new AlertDialog.Builder(contextThemeWrapper).SetCancelable(false)
                                                                      .SetTitle(title)
                                                                      .SetMessage(message)
                                                                      .SetPositiveButton(positiveButtonCaption, (sender, args) => { positiveButtonAction.Invoke(sender, args); })
                                                                      .SetNegativeButton(negativeButtonCaption, (sender, args) => { negativeButtonAction.Invoke(sender, args); });

            // Cancel closes the dialog and Dispose releases its wrapper; the null-conditional
            // calls skip both while no dialog has been created.
            cancellation.Register(() =>
            {
                dialog?.Cancel();
                dialog?.Dispose();
            });

            // Only Create and Show run on the UI thread; the builder above is prepared on the
            // calling thread.
            _uiThread.Run(() =>
            {
                _logging.Diagnostic($"[DialogFeature][ShowConfirmation][{instanceId}] Attempt to show dialog ({title}|{message}|{positiveButtonCaption},{negativeButtonCaption}).");
                dialog = ShowDialog(instanceId, builder);
            });

            return Task.CompletedTask;
        }

        protected override Task ShowAlertAsync([NotNull] Guid instanceId, [NotNull] string title, [NotNull] string message, [NotNull] string closeButtonCaption,
            [NotNull] EventHandler<EventArgs> closeButtonAction, [NotNull] CancellationToken cancellation)
        {
            // Same flow as ShowConfirmationAsync, with a single close button in the positive slot.
            AlertDialog dialog = null;

            var contextThemeWrapper = new ContextThemeWrapper(_context, Resource.Style.MainTheme_Dialog);

            var builder = new AlertDialog.Builder(contextThemeWrapper).SetCancelable(false)
                                                                      .SetTitle(title)
                                                                      .SetMessage(message)
                                                                      .SetPositiveButton(closeButtonCaption, (sender, args) => { closeButtonAction.Invoke(sender, args); });

            cancellation.Register(() =>
            {
                dialog?.Cancel();
                dialog?.Dispose();
            });

            _uiThread.Run(() =>
            {
                _logging.Diagnostic($"[DialogFeature][ShowAlert][{instanceId}] Attempt to show dialog ({title}|{message}|{closeButtonCaption}).");
                dialog = ShowDialog(instanceId, builder);
            });

            return Task.CompletedTask;
        }

        private AlertDialog ShowDialog(Guid instanceId, AlertDialog.Builder builder)
        {
            var dialog = builder.Create();
            // The window type is applied between Create and Show, so it is in place when the
            // window is displayed.
            dialog.Window.SetType();
            dialog.Show();

            // Logged after Show returns; the instanceId pairs it with the earlier attempt message.
            _logging.Diagnostic($"[DialogFeature][ShowDialog][{instanceId}] Dialog has been shown.");

            return dialog;
        }
    }
}
