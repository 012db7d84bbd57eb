using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using MiroNor.Common.Extensions;

namespace MiroNor.NotificationReceiver.Droid
{
	/// <summary>
	/// Brings the main screen to the front (started when it is not there yet) so that a notification alert has an
	/// activity to show on; it finishes at once.
	/// </summary>
	[Activity(Theme = "@style/MainTheme.Transparent", NoHistory = true, ExcludeFromRecents = true)]
	public class DummyNotificationActivity : AppCompatActivity
	{
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

		/// <summary>
		/// Makes sure the main screen is in front; completes when it is (or after a timeout).
		/// </summary>
		public static Task StartMainActivityIfNotYet(NotificationReceiverApplication application)
		{
			var info = new ActivityManager.RunningAppProcessInfo();
			ActivityManager.GetMyMemoryState(info);
			// Nothing to do when the app is already in the foreground with the main screen as the
			// current activity.
			if (info.Importance == Importance.Foreground && application.CurrentActivity?.GetType() == application.MainActivity)
			{
				return Task.CompletedTask;
			}

			var shown = TcsEx<bool>.Asynchronous;

			void OnCurrentActivityChanged(Activity activity)
			{
				if (activity.GetType() == application.MainActivity)
				{
					shown.TrySetResult(true);
				}
			}

			application.CurrentActivityChanged += OnCurrentActivityChanged;
			// The handler is removed once the task ends, whether the main screen appeared or the
			// timeout fired.
			shown.Task.ContinueWith(_ => application.CurrentActivityChanged -= OnCurrentActivityChanged);

			var intent = new Intent(application, typeof(DummyNotificationActivity));
			// NewTask is needed because the activity is started from the application context, not
			// from an activity.
			intent.AddFlags(ActivityFlags.NewTask);
			application.StartActivity(intent);

			// After 10 s the task completes with false, so callers never wait forever. Whichever
			// result comes second is a no-op.
			Task.Delay(Timeout).ContinueWith(_ => shown.TrySetResult(false));

			return shown.Task;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			var intent = new Intent(this, ((NotificationReceiverApplication)Application).MainActivity);
			// ReorderToFront brings an existing main screen forward instead of creating another.
			// This activity then finishes, and NoHistory keeps it out of the back stack.
			intent.AddFlags(ActivityFlags.ReorderToFront);
			StartActivity(intent);
			Finish();
		}
	}
}
