namespace MiroNor.Common.Droid.Notifiers
{
    using MiroNor.Common.Application.Threading;
    using MiroNor.Common.Extensions;
    using MiroNor.Common.Notification;
    using MiroNor.Common.Notifiers;
    using System;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Graphics;
    using Google.Android.Material.Snackbar;

    /// <summary>
    ///     An implementation of the <c>ISnackBarNotifier</c> interface that displays snackbar banners in the
    ///     Android application to notify the user.
    /// </summary>
    /// <threadsafety static="true" instance="true" />
    public sealed class SnackBarNotifier : ISnackBarNotifier, IResolvableNotifier, INotifier {
        /// <summary>
        /// Stays null until SetContext is called; until then every display call returns without
        /// showing anything.
        /// </summary>
        private Activity _context;

        private readonly IUIThread _uiThread;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SnackBarNotifier" /> class.
        /// </summary>
        /// <param name="uiThread">
        ///     The UI thread of the app.
        /// </param>
        public SnackBarNotifier(IUIThread uiThread) {
            _uiThread = uiThread;
        }

        /// <summary>
        ///     This method sets the activity context in order for the Snackbar to be placed inside the UI.
        /// </summary>
        public void SetContext(Activity activity) {
            _context = activity;
        }

        /// <summary>
        ///     Notifies the user via a snackbar banner.
        /// </summary>
        /// <param name="notification">
        ///     The notification to generate the notification for.
        /// </param>
        /// <param name="resolve">
        ///     The function to get the notification resolved.
        /// </param>
        public void Notify(INotification notification, Func<Task<bool>> resolve) {
            ShowNotification(notification, resolve);
        }

        /// <summary>
        ///     Notifies the user via a snackbar banner.
        /// </summary>
        /// <param name="notification">
        ///     The notification to generate the notification for.
        /// </param>
        public void Notify(IResolvableNotification notification) {
            ShowNotification(notification, notification.TryResolve);
        }

        /// <summary>
        ///     Notifies the user via a snackbar banner.
        /// </summary>
        /// <param name="notification">
        ///     The resolvable notification to display.
        /// </param>
        /// <param name="scheduledTime">
        ///     The time to display the notification.
        /// </param>
        public void Notify(IResolvableNotification notification, DateTime? scheduledTime) {
            // scheduledTime is not read here; the banner is shown at once, as in the overload
            // without a time.
            ShowNotification(notification, notification.TryResolve);
        }

        /// <summary>
        ///     Displays a snackbar with the specified message to the user.
        /// </summary>
        /// <param name="message">
        ///     The message to display.
        /// </param>
        /// <returns>
        ///     An asynchronous cancellable action.
        /// </returns>
        public Task Notify(string message) {
            // Without an activity the message is dropped and the caller still gets a completed
            // task.
            if (_context == null) {
                return TaskEx.Completed;
            }

            // The snackbar is built and shown inside the UI thread callback, while the task below
            // returns straight away without waiting for it.
            _uiThread.Run(
                () => {
                    // Anchors the banner to the activity's root content view.
                    Snackbar.Make(_context.FindViewById(Android.Resource.Id.Content), message, Snackbar.LengthLong).Show();
                }
            );

            return TaskEx.Completed;
        }

        /// <summary>
        ///     Removes a notification from the user interface. This is a no-op for
        ///     snackbar banners.
        /// </summary>
        /// <param name="notification">
        ///     The resolvable notification to withdraw.
        /// </param>
        public void Withdraw(IResolvableNotification notification) {
        }

        /// <summary>
        /// All notification overloads end up here, so any change to how banners look or retry
        /// applies to every one of them.
        /// </summary>
        private void ShowNotification(INotification notification, Func<Task<bool>> resolve) {
            if (_context == null) {
                return;
            }

            // The options menu is refreshed before the banner appears and again after a successful
            // resolve.
            _uiThread.Run(() => {
                    _context.InvalidateOptionsMenu();

                    var snackbar = Snackbar.Make(_context.FindViewById(Android.Resource.Id.Content), notification.Description, Snackbar.LengthLong)
                                           .SetAction(
                                               MiroNor.Common.Resources.FrameworkStrings.Retry,
                                               async action => {
                                                   // _context is read when Retry is tapped rather than
                                                   // when the banner was shown, so the activity that
                                                   // handles it may differ from the one that displayed
                                                   // it.
                                                   if (await resolve()) {
                                                       _context.InvalidateOptionsMenu();
                                                   } else {
                                                       // A failed resolve shows the same banner again with
                                                       // the same resolve function, so Retry can repeat
                                                       // until resolve returns true or the banner is left
                                                       // to time out.
                                                       Notify(notification, resolve);
                                                   }
                                               }
                                           ).SetActionTextColor(Color.OrangeRed);

                    // Caps the banner text at one line, so a long description is cut off instead
                    // of making the banner taller.
                    snackbar.View.FindViewById<Android.Widget.TextView>(Resource.Id.snackbar_text).SetMaxLines(1);

                    snackbar.Show();
                }
            );
        }
    }
}
