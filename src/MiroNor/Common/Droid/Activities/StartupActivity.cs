/*
 * Startup activity that makes the window draw edge to edge under a transparent or translucent
 * status bar. It optionally shows a static content layout, then hands control to the
 * BaseApplication launch.
 */
#nullable enable
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Device;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Droid.Application;
using MiroNor.Common.Droid.Application.Permissions;
using MiroNor.Common.Resources;

namespace MiroNor.Common.Droid.Activities
{
    [Register("mironor.common.droid.activities.StartupActivity")]
    public class StartupActivity : AppCompatActivity
    {
        /// <summary>
        /// Layout shown while launching. It must be set before the activity is created; zero or a
        /// negative value leaves the activity with no content view.
        /// </summary>
        public static int ContentResourceId { get; set; }

        protected override void OnCreate(global::Android.OS.Bundle? bundle)
        {
            base.OnCreate(bundle);

            if (Build.VERSION.SdkInt > BuildVersionCodes.Kitkat)
            {
                Window!.ClearFlags(WindowManagerFlags.TranslucentStatus);
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                Window.SetStatusBarColor(global::Android.Graphics.Color.Transparent);
            }
            else
                Window!.AddFlags(WindowManagerFlags.TranslucentStatus);

            // LayoutStable with LayoutFullscreen lets the content extend behind the status bar set
            // up above.
            Window.DecorView.SystemUiVisibility = (StatusBarVisibility) (SystemUiFlags.LayoutStable | SystemUiFlags.LayoutFullscreen);

            // If the application object is not a BaseApplication, the activity stays empty and
            // nothing is launched.
            var baseApplication = Application as BaseApplication;
            if (baseApplication == null) return;
            if (ContentResourceId > 0)
                SetContentView(ContentResourceId);
            baseApplication.TryLaunch();
        }
    }
}
