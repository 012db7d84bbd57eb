/*
 * Shows a blocking spinner, held in an AlertDialog over the current activity, for the
 * loading-overlay base class. Showing the dialog saves the activity's requested orientation in a
 * static field and locks it; dismissing the dialog puts the saved value back. Updates run through
 * the UI thread. When built without an activity, the dialog is null and these updates do nothing
 * until SetContext supplies one.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Droid.Extensions;
using MiroNor.Common.Overlays;

namespace MiroNor.Common.Droid.Dialogs
{
    public sealed class BusyProgressDialog : LoadingOverlayBase
    {
        /// <summary>
        /// Static, so all instances share it: the dialog shown most recently decides which
        /// orientation a dismissal restores.
        /// </summary>
        private static Android.Content.PM.ScreenOrientation _currentScreenOrientation;
        private AlertDialog _dialog;
        private Activity _context;
        private readonly IUIThread _uiThread;
        private Guid _newContextId;
        private Guid _oldContextId;

        public BusyProgressDialog(Activity context, IUIThread uiThread) : this(uiThread)
        {
            _context = context;
            _dialog = NewAlertDialog(_context);
        }

        public BusyProgressDialog(IUIThread uiThread)
        {
            _uiThread = uiThread;
            _oldContextId = _newContextId = Guid.NewGuid();
        }

        protected override void Overlay(bool show)
        {
            _uiThread.Run(() => { _dialog?.SetState(show); });
        }

        protected override Task UpdateOverlayMessage(string message)
        {
            _uiThread.Run(() => { _dialog?.SetMessage(message); });
            return Task.CompletedTask;
        }

        protected override void HideOverlay(float alpha)
        {
            _uiThread.Run(() =>
            {
                if (_dialog != null && _dialog.IsShowing)
                {
                    _dialog.Dismiss();
                    // After dismissing, the User orientation is requested for the activity.
                    _context.RequestedOrientation = Android.Content.PM.ScreenOrientation.User;
                }
            });
        }

        private static AlertDialog NewAlertDialog(Activity context)
        {
            var dialog = new ProgressBar(context, null, Android.Resource.Attribute.ProgressBarStyle) { Indeterminate = true };
            dialog.IndeterminateDrawable.SetColorFilter(Android.Graphics.Color.White, Android.Graphics.PorterDuff.Mode.SrcIn);
            // Not cancelable, so back presses and outside taps leave it showing; only dismissal
            // from code hides it.
            var alertDialog = new AlertDialog.Builder(context, Resource.Style.MainTheme_ProgressDialog).Create();
            alertDialog.SetCancelable(false);
            alertDialog.SetView(dialog);
            alertDialog.DismissEvent += (s, e) =>
            {
                context.RequestedOrientation = _currentScreenOrientation;
            };

            alertDialog.ShowEvent += (s, e) =>
            {
                // Saved before locking, so the dismiss handler has the value to restore.
                _currentScreenOrientation = context.RequestedOrientation;
                context.RequestedOrientation = Android.Content.PM.ScreenOrientation.Locked;
            };

            return alertDialog;
        }

        public void SetContext(Activity activity)
        {
            // A spinner showing on the activity left behind moves to the new one (else it stays there, never hidden).
            var showing = _dialog?.IsShowing == true;
            // Hidden before the field is replaced, because the old dialog can no longer be reached
            // afterwards.
            _dialog?.SetState(false);
            _context = activity;
            _dialog = NewAlertDialog(activity);
            _dialog.SetState(showing);
            // The current id becomes the old one, and a fresh id marks the new activity.
            _oldContextId = _newContextId;
            _newContextId = Guid.NewGuid();
        }

        public void DismissIfCurrentContext(Activity activity)
        {
            // Reference check: an older activity shutting down after SetContext will not dismiss
            // the spinner now shown on the newer one.
            if (activity == _context)
                _dialog?.Dismiss();
        }
    }
}
