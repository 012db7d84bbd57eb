// Stand-in for Android.App.Activity (Mono.Android): a screen of the app. The runtime (ActivityStack) creates it through
// its parameterless constructor and drives its lifecycle on the main thread; its views live in AN2's Window; the
// options menu is rebuilt (cleared, created, prepared) on InvalidateOptionsMenu; permission requests are answered
// from the device's answer table.
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace Android.App
{
    /// <summary>The results an activity gives to its caller.</summary>
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    internal enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }

    /// <summary>A single screen of the app.</summary>
    public class Activity : ContextThemeWrapper
    {
        private string _title;
        private Window _window;
        private bool _menuCreated;

        public Activity() { }

        /// <summary>
        /// Both arguments are ignored, so no Java object is wrapped. In Mono.Android this
        /// constructor wraps an existing Java instance.
        /// </summary>
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) { }

        public Application Application => (Application)global::Android.App.Application.Context;

        public Intent Intent { get; set; }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnTitleChanged(new Java.Lang.String(value ?? string.Empty), default);
            }
        }

        /// <summary>
        /// Setting this only stores the value and never rotates anything. On Android the activity's
        /// screen is turned to the requested orientation.
        /// </summary>
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public Window Window => _window ??= new Window(this);

        public MenuInflater MenuInflater => new MenuInflater(this);

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public bool IsTaskRoot => AndroidRuntime.Tasks.IsRoot(this);

        public bool IsFinishing { get; internal set; }

        public bool IsDestroyed => State == ActivityState.Destroyed;

        internal ActivityState State { get; set; }

        internal Activity ResultTo { get; set; }

        internal int RequestCode { get; set; } = -1;

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Intent ResultData { get; private set; }

        internal bool NoHistory { get; set; }

        public virtual void SetContentView(int layoutResID) => Window.SetContentView(layoutResID);

        public virtual void SetContentView(View view) => Window.SetContentView(view);

        public virtual void AddContentView(View view, ViewGroup.LayoutParams @params) => Window.AddContentView(view, @params);

        public View FindViewById(int id) => Window.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Window.FindViewById<T>(id);

        /// <summary>Runs the action now when on the main thread, otherwise posts it there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                action();
                return;
            }

            new Handler(Looper.MainLooper).Post(action);
        }

        /// <summary>Rebuilds the options menu: cleared, created and prepared again (on the main thread).</summary>
        public void InvalidateOptionsMenu() => new Handler(Looper.MainLooper).Post(RebuildOptionsMenu);

        public override void StartActivity(Intent intent) => AndroidRuntime.Tasks.Start(this, intent, null, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => AndroidRuntime.Tasks.Start(this, intent, this, requestCode);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            IsFinishing = true;
            AndroidRuntime.Tasks.Finish(this);
        }

        /// <summary>Finishes this activity and all below it in the task.</summary>
        public void FinishAffinity() => AndroidRuntime.Tasks.FinishAffinity(this);

        /// <summary>Asks the user (the device's answer table) for permissions; answered by OnRequestPermissionsResult.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => AndroidRuntime.IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray();
            new Handler(Looper.MainLooper).Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        /// <summary>True for a permission the user has refused, unless with "don't ask again" (the device's answer table).</summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => AndroidRuntime.ShowsRationale(permission);

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        protected virtual void OnCreate(Bundle savedInstanceState) => Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnStart() => Application?.Dispatch(c => c.OnActivityStarted(this));

        protected virtual void OnRestart() { }

        protected virtual void OnResume() => Application?.Dispatch(c => c.OnActivityResumed(this));

        protected virtual void OnPause() => Application?.Dispatch(c => c.OnActivityPaused(this));

        protected virtual void OnStop() => Application?.Dispatch(c => c.OnActivityStopped(this));

        protected virtual void OnDestroy() => Application?.Dispatch(c => c.OnActivityDestroyed(this));

        protected virtual void OnNewIntent(Intent intent) { }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }

        protected virtual void OnTitleChanged(ICharSequence title, Graphics.Color color) { }

        internal void PerformCreate()
        {
            // The saved state is always null here, because activities are never recreated. Android
            // passes the bundle saved before the activity was recreated.
            OnCreate(null);
            State = ActivityState.Created;
        }

        internal void PerformStart()
        {
            if (State == ActivityState.Stopped) OnRestart();
            OnStart();
            State = ActivityState.Started;
        }

        internal void PerformResume()
        {
            OnResume();
            State = ActivityState.Resumed;
            if (!_menuCreated) RebuildOptionsMenu();
        }

        internal void PerformPause()
        {
            OnPause();
            State = ActivityState.Paused;
        }

        internal void PerformStop()
        {
            OnStop();
            State = ActivityState.Stopped;
        }

        internal void PerformDestroy()
        {
            OnDestroy();
            State = ActivityState.Destroyed;
        }

        internal void PerformNewIntent(Intent intent)
        {
            Intent = intent;
            OnNewIntent(intent);
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        private void RebuildOptionsMenu()
        {
            if (IsDestroyed) return;
            _menuCreated = true;
            var menu = Window.Menu;
            menu.Clear();
            if (OnCreateOptionsMenu(menu)) OnPrepareOptionsMenu(menu);
        }
    }
}
