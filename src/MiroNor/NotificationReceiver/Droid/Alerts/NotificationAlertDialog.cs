/*
 * Shows one notification as a themed Android alert dialog and reports what the user does through
 * events. Show builds the dialog on the UI thread the first time it is called, wakes the screen,
 * lets the dialog appear over the lock screen, and returns a task that later calls share. When
 * that task finishes, the lock-screen flag is cleared again and the instance disposes itself.
 * SetNotification swaps the content of a dialog that is built and still pending. Reply buttons
 * raise Replied, the close button raises Dismissed, and an optional unlock slider keeps the
 * buttons hidden until it raises Unlocked.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content.Resources;
using MiroNor.Common;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Droid;
using MiroNor.Common.Droid.Application;
using MiroNor.Common.Droid.Extensions;
using MiroNor.Common.Droid.Widget;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Timing;
using MiroNor.NotificationReceiver.Droid.Utils;
using MiroNor.NotificationReceiver.Portable;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.Extensions;
using MiroNor.NotificationReceiver.Portable.Resources;
using MiroNor.NotificationReceiver.Portable.Settings;
using Timer = System.Timers.Timer;

namespace MiroNor.NotificationReceiver.Droid.Alerts
{
    public partial class NotificationAlertDialog : INotificationPopup, IDisposable
    {
        /// <summary>
        /// Tag marker for buttons. It is compared by reference in CreateButton, so only this exact
        /// instance exempts a button from the read-only styling.
        /// </summary>
        private static readonly Java.Lang.Object ShowDetails = "ShowDetails";
        private readonly IList<Button> _alertButtons = new List<Button>();
        private readonly IClock _clock;
        private readonly ILogging _logContext;
        private readonly IUIThread _uiThread;
        /// <summary>
        /// Screen-bright wake lock whose AcquireCausesWakeup flag turns the screen on when it is
        /// acquired. The type name is used as its tag.
        /// </summary>
        private readonly PowerManager.WakeLock _wakeLock;
        private AlertDialog _dialog;
        private NotificationReceiverApplication _application;
        private Slider _unlockingSlider;
        private Timer _timer;
        /// <summary>
        /// Null until the first Show call. After that it holds the single completion source that
        /// every caller waits on.
        /// </summary>
        private TaskCompletionSource<bool> _showTask;

        public NotificationAlertDialog(
            NotificationReceiverApplication application,
            IUIThread uiThread,
            IClock clock,
            INotification notification,
            ILogging logContext)
        {
            _application = application;
            _uiThread = uiThread;
            _clock = clock;
            _logContext = logContext;
            var powerManager = (PowerManager)_application.GetSystemService(Context.PowerService);
            _wakeLock = powerManager.NewWakeLock(WakeLockFlags.ScreenBright | WakeLockFlags.AcquireCausesWakeup, GetType().Name);
            Notification = notification;
        }

        public event Action<Guid, string> Replied;
        public event Action Expired;
        public event Action Dismissed;
        public event Action Unlocked;

        public INotification Notification { get; private set; }

        public void SetNotification(INotification notification)
        {
            // The CompareExchange with null/null never changes the field. It only reads it
            // atomically. Updates are skipped before Show has built the dialog and once the shown
            // task has finished.
            if ((notification == null)
                || (_dialog == null)
                || (Interlocked.CompareExchange(ref _showTask, null, null)?.Task.IsCompleted ?? false))
            {
                return;
            }

            Notification = notification;
            // Old buttons are unhooked and disposed before the list is cleared, so clicks on stale
            // views cannot raise Replied for the new notification.
            _alertButtons.ForEach(button =>
            {
                button.Click -= OnButtonClick;
                button.Dispose();
            });
            _alertButtons.Clear();
            // Replaces the interval timer so it follows the new notification's ExpireTimeout.
            SetTimer();
            InitializeSubjectTextView(_dialog.FindViewById<TextView>(Resource.Id.subject_text));
            InitializeMessageWebView(_dialog.FindViewById<WebView>(Resource.Id.message_web_view));
            var view = _dialog.FindViewById(Resource.Id.alert_container);
            var theme = Utils.Utils.GetPriorityTheme(Notification.Priority);
            _dialog.Context.SetTheme(theme);
            view.Context.SetTheme(theme);
            // The new buttons are inflated and added on the UI thread.
            _uiThread.Run(() =>
            {
                CreateButtons(view, Notification);
            });
            CreateProgressBar(view);
        }

        public Task Show(bool requireUnlock, CancellationToken token)
        {
            var tcs = TcsEx<bool>.Asynchronous;
            // Only the first caller installs its source. Any later or concurrent call gets the
            // existing task, and its own source is dropped.
            var task = Interlocked.CompareExchange(ref _showTask, tcs, null);

            if (task != null)
            {
                return task.Task;
            }

            // Cancelling the token turns the screen lock off and ends the task as cancelled. That
            // in turn triggers the cleanup continuation below.
            token.Register(() => { ReleaseWakeLock(); tcs.TrySetCanceled(); });

            // Completed notifications get no timer because their dialog shows no countdown.
            if (!Notification.IsCompleted)
            {
                SetTimer();
            }

            _uiThread.Run(() =>
            {
                _dialog = BuildAlertDialog(requireUnlock);
                // Both the current activity and the dialog window are allowed over the lock
                // screen. The activity flag is reset in the continuation below.
                _application.CurrentActivity?.Window.SetShowWhenLocked(true);
                _dialog.Window.SetShowWhenLocked(true);
                _dialog.Show();
                // The wake lock is taken only after the dialog is visible, so the screen wakes
                // onto it.
                AcquireWakeLock();
            });
            
            // Runs on success, fault or cancellation alike, and always disposes this instance on
            // the UI thread.
            tcs.Task.ContinueWith(t => _uiThread.Run(() =>
            {
                // Uses null-conditional access because Dispose sets _application to null.
                _application?.CurrentActivity?.Window.SetShowWhenLocked(false);
                Dispose();
            }));

            return tcs.Task;
        }

        private void ReleaseWakeLock()
        {
            try
            {
                _wakeLock.Release();
            }
            catch
            {
                // ignored
            }
        }

        private void AcquireWakeLock()
        {
            try
            {
                _wakeLock.Acquire();
            }
            catch
            {
                // ignored
            }
        }

        private void SetTimer()
        {
            _timer?.Dispose();
            // The timer ticks 100 times per expiry period. For example, a 60 s ExpireTimeout gives
            // a 600 ms interval. The timer is only created here, not started.
            _timer = new Timer(TimeSpan.FromMilliseconds(Notification.ExpireTimeout.TotalMilliseconds / 100d).TotalMilliseconds);
        }

        private AlertDialog BuildAlertDialog(bool requireUnlock)
        {
            var theme = Utils.Utils.GetPriorityTheme(Notification.Priority);
            var mInflater = _application.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            // The theme wrapper is based on the current activity and the notification's priority
            // theme, so the inflated layout and the builder both use that theme.
            var cw = new ContextThemeWrapper(_application.CurrentActivity, theme);
            var builder = new AlertDialog.Builder(cw);
            var view = mInflater.CloneInContext(cw).Inflate(Resource.Layout.notification_alert, null, true);
            InitializeSubjectTextView(view.FindViewById<TextView>(Resource.Id.subject_text));
            InitializeMessageWebView(view.FindViewById<WebView>(Resource.Id.message_web_view));
            var cornerSize = Utils.Utils.GetDimens(Resource.Dimension.alert_corner_radius, view.Context.Resources);
            var scrollContainer = view.FindViewById<ConstraintLayout>(Resource.Id.alert_container);
            // Clipping to the outline keeps content inside the rounded background set on the next
            // line.
            scrollContainer.ClipToOutline = true;
            Utils.Utils.SetCustomBackgroundLayout(view, scrollContainer, null, Resource.Color.background, cornerSize);
            var bubbleLayout = view.FindViewById<FrameLayout>(Resource.Id.buttons_bubble_layout);
            Utils.Utils.SetCustomBackgroundLayout(view, bubbleLayout, Resource.Layout.shape_alert_button_bottom_shadow, null, null);
            var buttonsLayout = view.FindViewById<FlowLayout>(Resource.Id.buttons_layout);
            builder.SetView(view);
            var dialog = builder.Create();
            var receivedAtText = view.FindViewById<TextView>(Resource.Id.received_at_text);
            var respondedAtText = view.FindViewById<TextView>(Resource.Id.responded_at_text);

            // A completed notification is shown read-only. The countdown is hidden, the received
            // and response lines appear, and the buttons lose their top margin.
            if (Notification.IsCompleted)
            {
                view.FindViewById<ProgressBar>(Resource.Id.countdown_progress).Visibility = ViewStates.Gone;
                SetReceivedAtText(receivedAtText);
                SetResponseText(respondedAtText);

                var mp = (ViewGroup.MarginLayoutParams)buttonsLayout.LayoutParameters;
                mp.SetMargins(mp.LeftMargin, 0, mp.RightMargin, mp.BottomMargin);
            }
            else
            {
                receivedAtText.Visibility = ViewStates.Gone;
                respondedAtText.Visibility = ViewStates.Gone;
                CreateProgressBar(view);
            }

            dialog.Window.SetLayout(WindowManagerLayoutParams.MatchParent, WindowManagerLayoutParams.WrapContent);
            // The transparent window background lets the rounded custom background show through.
            dialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);
            dialog.SetCanceledOnTouchOutside(false);
            // Back press and outside taps cannot close the dialog, so the close button is the only
            // path to Dismissed.
            dialog.SetCancelable(false);
            dialog.Window.SetType();
            var closeButton = view.FindViewById<Button>(Resource.Id.alert_close_button);
            closeButton.Click += OnDialogCanceled;
            CreateButtons(view, Notification);

            // With unlock required, the buttons are made Invisible rather than Gone, so they keep
            // their space. The close button is hidden until the slide completes.
            if (requireUnlock)
            {
                _unlockingSlider = view.FindViewById<Slider>(Resource.Id.unlock_slider);
                _unlockingSlider.Visibility = ViewStates.Visible;
                _unlockingSlider.SetSliderLabel(Strings.Caption_SlideToOpen);
                closeButton.Visibility = ViewStates.Gone;
                buttonsLayout.Visibility = ViewStates.Invisible;

                _unlockingSlider.OnSlideCompleted += () =>
                {
                    closeButton.Visibility = ViewStates.Visible;
                    buttonsLayout.Visibility = ViewStates.Visible;
                    Unlocked?.Invoke();
                };
            }

            return dialog;
        }

        private void InitializeMessageWebView(WebView messageWebView)
        {
            messageWebView.HorizontalScrollBarEnabled = false;
            messageWebView.VerticalScrollBarEnabled = false;
            // The empty base URL and null MIME type and encoding are passed with the styled HTML
            // built from the notification message.
            messageWebView.LoadDataWithBaseURL(string.Empty, Notification.GetMessageAsHtmlWithStyles(), null, null, null);
        }

        private void InitializeSubjectTextView(TextView subjectTextView)
        {
            if (string.IsNullOrWhiteSpace(Notification.Subject))
            {
                // Invisible keeps the subject's space in the layout, and clearing the text removes
                // any subject left over from a previous notification.
                subjectTextView.Visibility = ViewStates.Invisible;
                subjectTextView.Text = string.Empty;
                return;
            }

            subjectTextView.Visibility = ViewStates.Visible;
            subjectTextView.Text = Notification.Subject;
        }

        private void CreateButtons(View view, INotification notification)
        {
            var buttonsLayout = view.FindViewById<FlowLayout>(Resource.Id.buttons_layout);
            // Clearing first lets SetNotification rebuild the buttons without duplicating them.
            buttonsLayout.RemoveAllViews();

            foreach (var buttonText in notification.Buttons)
            {
                var button = CreateButton(view, buttonText);
                buttonsLayout.AddView(button);
            }
        }

        private View CreateButton(View view, string buttonText, Java.Lang.Object tag = null)
        {
            var inflater = (LayoutInflater)_application.GetSystemService(Context.LayoutInflaterService);
            var cw = new ContextThemeWrapper(_application, Resource.Style.ButtonStyle);
            var buttonLayout = inflater.CloneInContext(cw).Inflate(Resource.Layout.view_button, null);
            var button = buttonLayout.FindViewById<Button>(Resource.Id.action_button);
            button.Tag = tag;
            button.Text = buttonText;

            // On a completed notification every button except one tagged ShowDetails is disabled
            // and restyled instead of getting a click handler.
            if (Notification.IsCompleted && (object)tag != (object)ShowDetails)
            {
                button.Enabled = false;
                // Mutate gives this button its own drawable state, so restyling its stroke does
                // not change other buttons that use the same resource.
                var drawable = (LayerDrawable)_application.ApplicationContext.GetDrawable(Resource.Drawable.shape_alert_button_received).Mutate();
                Color secondaryColor;

                // The exact reply is outlined in the primary color and bold. An outside
                // confirmation gets dark gray and bold. All other buttons get the hint color at
                // half opacity.
                if (string.Equals(buttonText, Notification.RepliedWith, StringComparison.InvariantCulture))
                {
                    secondaryColor = cw.GetColorOf(MiroNor.Common.Droid.Resource.Color.primary);
                    button.Typeface = ResourcesCompat.GetFont(cw, Resource.Font.montserrat_bold);
                }
                else if (Notification.IsNotificationConfirmedOutside(buttonText))
                {
                    secondaryColor = cw.GetColorOf(MiroNor.Common.Droid.Resource.Color.textColorDarkGray);
                    button.Typeface = ResourcesCompat.GetFont(cw, Resource.Font.montserrat_bold);
                }
                else
                {
                    secondaryColor = cw.GetColorOf(MiroNor.Common.Droid.Resource.Color.textColorHint);
                    button.Alpha = 0.5f;
                }

                ((GradientDrawable)drawable.GetDrawable(1).Mutate())
                    ?.SetStroke((int)Math.Round(view.Context.Resources.GetDimension(Resource.Dimension.button_border_width)), secondaryColor);

                button.Background = drawable;
            }
            else
            {
                button.Click += OnButtonClick;
            }

            // Every button is tracked, clickable or not, so SetNotification and Dispose can unhook
            // and dispose all of them.
            _alertButtons.Add(button);

            return buttonLayout;
        }

        private void OnDialogCanceled(object sender, EventArgs e)
        {
            Dismissed?.Invoke();
        }

        private void OnButtonClick(object sender, EventArgs e)
        {
            if (!(sender is Button button))
            {
                return;
            }

            var buttonText = button.Text;
            _logContext.Diagnostic($"Notification '{Notification.Id}' confirmed with '{buttonText}'");
            Replied?.Invoke(Notification.Id, buttonText);
        }

        private void SetReceivedAtText(TextView textView)
        {
            var title = Strings.Caption_Received;
            var received = ConvertDateTimeToString(Notification.ReceivedAt);
            var receivedAtText = $"{title}: {received}";
            var spannable = new SpannableString(receivedAtText);
            // The bold span starts at the colon after the title and runs to the end. With an
            // 8-character title, it covers index 8 onward, which is ": " plus the date.
            spannable.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Bold), title.Length, receivedAtText.Length, SpanTypes.ExclusiveExclusive);
            textView.SetText(spannable, TextView.BufferType.Spannable);
        }

        private void SetResponseText(TextView textView)
        {
            var title = Strings.Caption_Response;
            var responded = Notification.RepliedWith ?? string.Empty;
            var at = Strings.Caption_At;
            // A missing reply time falls back to DateTime.MinValue, which is still converted and
            // printed.
            var respondedAt = ConvertDateTimeToString(Notification.RepliedAt ?? DateTime.MinValue);
            var responseAtText = $"{title}: {responded} {at} {respondedAt}";
            var spannable = new SpannableString(responseAtText);
            // Text layout is title, ": ", reply, " ", at, " ", time. With title length 8, reply
            // "OK" and at length 2, the first span covers [9,12), which is " OK". The second span
            // covers index 15 to the end, which is the space plus the time.
            spannable.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Bold), title.Length + 1, (title + responded).Length + 2, SpanTypes.ExclusiveExclusive);

            spannable.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Bold), title.Length + responded.Length + at.Length + 3, responseAtText.Length, SpanTypes.ExclusiveExclusive);
            textView.SetText(spannable, TextView.BufferType.Spannable);
        }

        private string ConvertDateTimeToString(DateTime dateTime)
        {
            // ToLocalTime treats an Unspecified kind as UTC. In this custom format, '/' and ':'
            // become the current culture's date and time separators.
            return dateTime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss");
        }

        public void Dispose()
        {
            _application = null;
            _timer?.Dispose();
            _alertButtons.ForEach(button =>
            {
                button.Click -= OnButtonClick;
                button.Dispose();
            });
            _alertButtons.Clear();

            if (_dialog != null)
            {
                // The dialog is dismissed only if it is still showing and is disposed either way.
                _dialog.CancelEvent -= OnDialogCanceled;

                if (_dialog.IsShowing)
                {
                    _dialog.Dismiss();
                }

                _dialog.Dispose();
            }
        }
    }
}
