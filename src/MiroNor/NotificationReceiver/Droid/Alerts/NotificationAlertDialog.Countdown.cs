using System;
using System.Threading;
using Android.Views;
using Android.Widget;
using MiroNor.NotificationReceiver.Portable.Extensions;

namespace MiroNor.NotificationReceiver.Droid.Alerts
{
    public partial class NotificationAlertDialog
    {
        private int _expired;

        /// <summary>
        /// Shows the time left to reply in the countdown bar (100 steps, one per tick of the timer); raises
        /// <see cref="Expired"/> when no time is left.
        /// </summary>
        private void CreateProgressBar(View view)
        {
            var progressBar = view.FindViewById<ProgressBar>(Resource.Id.countdown_progress);
            var timer = _timer;
            if (progressBar == null || timer == null)
            {
                return;
            }

            progressBar.Max = 100;
            UpdateProgress(progressBar);

            // Elapsed fires off the UI thread, so the bar is updated through _uiThread.
            timer.Elapsed += (sender, args) => _uiThread.Run(() => UpdateProgress(progressBar));
            timer.Start();
        }

        private void UpdateProgress(ProgressBar progressBar)
        {
            // The result is scaled to the bar's 0–100 range. A value below 0.005 rounds to 0,
            // which counts as expired.
            var progress = (int)Math.Round(Notification.GetCurrentProgress(_clock) * 100);
            progressBar.Progress = progress;

            // Only the first tick that reaches 0 stops the timer and raises Expired. Ticks already
            // queued after it just set the bar again.
            if (progress > 0 || Interlocked.Exchange(ref _expired, 1) == 1)
            {
                return;
            }

            _timer?.Stop();
            _logContext.Diagnostic($"Notification '{Notification.Id}' expired");
            Expired?.Invoke();
        }
    }
}
