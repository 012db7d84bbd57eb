// Stand-in for AndroidX.AppCompat (Xamarin.AndroidX.AppCompat): AppCompatActivity (a FragmentActivity with a support
// action bar over a Toolbar), AppCompatDelegate, ActionBarDrawerToggle (the toolbar's navigation button opens and closes
// the drawer), AlertDialog with its Builder, ContextThemeWrapper, Toolbar and AppCompatResources.
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : FragmentActivity
    {
        public AppCompatActivity() { }

        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// Only stores the toolbar in a new ActionBar; AndroidX also makes the toolbar show the
        /// activity's title and options menu, which nothing here does.
        /// </summary>
        public void SetSupportActionBar(Toolbar toolbar) => SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
    }

    /// <summary>The action bar of an activity, shown by its toolbar.</summary>
    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(Toolbar toolbar) => Toolbar = toolbar;

        internal Toolbar Toolbar { get; }

        public bool HomeButtonEnabled { get; private set; }

        public bool DisplayHomeAsUp { get; private set; }

        public bool DisplayShowTitle { get; private set; } = true;

        public void SetHomeButtonEnabled(bool enabled) => HomeButtonEnabled = enabled;

        /// <summary>
        /// These setters only store the flag, while in AndroidX they change what the toolbar shows,
        /// such as the up arrow as its navigation icon.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUp = showHomeAsUp;

        public void SetDisplayShowTitleEnabled(bool showTitle) => DisplayShowTitle = showTitle;
    }

    public abstract class AppCompatDelegate : Java.Lang.Object
    {
        /// <summary>Whether vector drawables may be used from resources on older platforms.</summary>
        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }

    /// <summary>Ties a drawer layout to the toolbar's navigation button and reports drawer events.</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        private readonly AndroidX.DrawerLayout.Widget.DrawerLayout _drawerLayout;

        public ActionBarDrawerToggle(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ActionBarDrawerToggle(Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            _drawerLayout = drawerLayout;
            if (toolbar != null) toolbar.NavigationClick += (sender, args) => Toggle();
        }

        /// <summary>
        /// The drawer callbacks and SyncState are empty here, while AndroidX moves the toggle's
        /// menu-to-arrow icon along with the drawer.
        /// </summary>
        public virtual void OnDrawerOpened(Android.Views.View drawerView) { }

        public virtual void OnDrawerClosed(Android.Views.View drawerView) { }

        public virtual void OnDrawerSlide(Android.Views.View drawerView, float slideOffset) { }

        public virtual void OnDrawerStateChanged(int newState) { }

        public void SyncState() { }

        private void Toggle()
        {
            if (_drawerLayout == null) return;
            const int start = (int)GravityFlags.Start;
            if (_drawerLayout.IsDrawerOpen(start)) _drawerLayout.CloseDrawer(start);
            else _drawerLayout.OpenDrawer(start);
        }
    }

    /// <summary>
    /// Derives from Android.App.AlertDialog here, whereas AndroidX's AppCompatDialog is not an
    /// android.app.AlertDialog.
    /// </summary>
    public class AppCompatDialog : Android.App.AlertDialog
    {
        protected internal AppCompatDialog(Context context, int themeResId) : base(context, themeResId) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        protected internal AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

        public new class Builder : Java.Lang.Object
        {
            private readonly Params _params = new Params();
            private readonly int _themeResId;

            public Builder(Context context) : this(context, 0) { }

            public Builder(Context context, int themeResId)
            {
                Context = context;
                _themeResId = themeResId;
            }

            public Context Context { get; }

            public Builder SetTitle(string title) => Set(() => _params.Title = title);

            public Builder SetMessage(string message) => Set(() => _params.Message = message);

            public Builder SetMessage(Java.Lang.ICharSequence message) => Set(() => _params.Message = message?.ToString());

            public Builder SetCancelable(bool cancelable) => Set(() => _params.Cancelable = cancelable);

            public Builder SetView(Android.Views.View view) => Set(() => _params.View = view);

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(() => _params.Buttons[(int)DialogButtonType.Positive] = (text, handler));

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(() => _params.Buttons[(int)DialogButtonType.Negative] = (text, handler));

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => Set(() => { _params.Items = items; _params.ItemsHandler = handler; });

            public AlertDialog Create() => _params.Apply(new AlertDialog(Context, _themeResId));

            private Builder Set(Action change)
            {
                change();
                return this;
            }
        }
    }
}

namespace AndroidX.AppCompat.View
{
    /// <summary>A context with a theme of its own (AppCompat's variant).</summary>
    public class ContextThemeWrapper : Android.Views.ContextThemeWrapper
    {
        public ContextThemeWrapper(Context @base, int themeResId) : base(@base, themeResId) { }
    }
}

namespace AndroidX.AppCompat.Widget
{
    /// <summary>The app bar: a title, a navigation button and a menu.</summary>
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public event EventHandler<NavigationClickEventArgs> NavigationClick;

        /// <summary>Taps the navigation (home) button.</summary>
        public bool PerformNavigationClick()
        {
            NavigationClick?.Invoke(this, new NavigationClickEventArgs(this));
            return NavigationClick != null;
        }

        public class NavigationClickEventArgs : EventArgs
        {
            public NavigationClickEventArgs(Android.Views.View view) => View = view;

            public Android.Views.View View { get; }
        }
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    public static class AppCompatResources
    {
        public static Drawable GetDrawable(Context context, int resId) => Drawable.Create(context, resId);
    }
}
