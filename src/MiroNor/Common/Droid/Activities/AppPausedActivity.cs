/*
 * Shows a full-screen pause screen until the app control reports a resume. A tap anywhere on the
 * layout asks IAppControl to resume, and the control's OnResume event closes the activity. The
 * event subscription made in OnCreate is removed in OnDestroy, and Back leaves the task instead of
 * returning to the paused screen.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.ConstraintLayout.Widget;
using MiroNor.Common.Application;
using MiroNor.Common.Resources;

namespace MiroNor.Common.Droid.Activities
{
    [Activity(Name = "miroNor.common.droid.activities.AppPausedActivity")]
    public sealed class AppPausedActivity : AppCompatActivity
    {
        private readonly IAppControl _appControl;
        private ConstraintLayout? _appPauseView;

        public AppPausedActivity()
        {
            // The locator's wrapper is disposed when the constructor ends; only its Instance is
            // kept.
            using var appControlFactory = MiroNor.Common.Device.ServiceLocator.Instance.GetService<IAppControl>();
            _appControl = appControlFactory.Instance;
        }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _appControl.OnResume += FinishThisActivity;

            SetContentView(Resource.Layout.AppPauseView);
            _appPauseView = FindViewById<ConstraintLayout>(Resource.Id.AppPauseView);
            _appPauseView!.Click += OnResume;
            FindViewById<TextView>(Resource.Id.AppPausedLabel)!.Text = FrameworkStrings.Caption_AppPaused;
            FindViewById<TextView>(Resource.Id.TapToUnpauseLabel)!.Text = FrameworkStrings.Caption_TapToUnpause;
        }

        public override void OnBackPressed()
        {
            // FinishAffinity also finishes the activities below this one in the task that share
            // its affinity, not just the pause screen.
            FinishAffinity();
        }

        protected override void OnDestroy()
        {
            _appPauseView!.Click -= OnResume;
            base.OnDestroy();
            _appControl.OnResume -= FinishThisActivity;
        }

        /// <summary>
        /// Click handler for the root layout, not the lifecycle OnResume. The returned task is not
        /// awaited, so the screen stays until the OnResume event reaches FinishThisActivity.
        /// </summary>
        private void OnResume(object? sender, EventArgs? e)
        {
            _appControl.TryResumeAsync(null);
        }

        private Task FinishThisActivity()
        {
            Finish();
            return Task.CompletedTask;
        }
    }
}
