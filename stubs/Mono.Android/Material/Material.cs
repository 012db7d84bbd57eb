// Stand-in for Google.Android.Material (Xamarin.Google.Android.Material): NavigationView (a drawer holding a menu whose
// item selection is raised as NavigationItemSelected), Snackbar (one at a time, kept in Snackbar.Current while shown so
// the device program can print it and tap its action) and FloatingActionButton (show/hide with listeners).
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Navigation
{
    public class NavigationView : FrameLayout
    {
        public NavigationView(Context context) : base(context) => Menu = new Menu(context);

        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs) => Menu = new Menu(context);

        public IMenu Menu { get; }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        /// <summary>A tap on a menu item of the drawer.</summary>
        public bool PerformItemSelected(IMenuItem item)
        {
            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
            return NavigationItemSelected != null && args.Handled;
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }

            public IMenuItem MenuItem { get; }
        }
    }
}

namespace Google.Android.Material.Snackbar
{
    /// <summary>A short message at the bottom of the screen, with an optional action.</summary>
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        private static readonly object Gate = new object();
        private static Snackbar _current;

        private readonly TextView _text;
        private readonly Button _action;
        private DateTime _until;

        private Snackbar(View parent, string text, int duration)
        {
            Parent = parent;
            Duration = duration;
            var context = parent.Context;
            var layout = new LinearLayout(context);
            _text = new TextView(context) { Id = ResourceTable.ResolveId("@+id/snackbar_text"), Text = text };
            _action = new Button(context) { Id = ResourceTable.ResolveId("@+id/snackbar_action"), Visibility = ViewStates.Gone };
            layout.AddView(_text);
            layout.AddView(_action);
            View = layout;
        }

        /// <summary>How long snackbars stay, as a factor of the real durations (the device program may raise it).</summary>
        public static double DurationFactor { get; set; } = 1.0;

        /// <summary>The snackbar on screen, or null.</summary>
        public static Snackbar Current
        {
            get
            {
                lock (Gate) return _current != null && !_current.Expire() ? _current : null;
            }
        }

        public View Parent { get; }

        public View View { get; }

        public int Duration { get; }

        public string Text => _text.Text;

        public string ActionText => _action.Visibility == ViewStates.Visible ? _action.Text : null;

        public bool IsShown { get; private set; }

        public static Snackbar Make(View view, string text, int duration)
        {
            if (view == null) throw new Java.Lang.IllegalArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            return new Snackbar(view, text, duration);
        }

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            _action.Text = text;
            _action.Visibility = string.IsNullOrEmpty(text) ? ViewStates.Gone : ViewStates.Visible;
            // Each call adds another Click handler, so calling SetAction twice runs both handlers
            // on one tap; Material's SetAction replaces the listener.
            _action.Click += (sender, args) =>
            {
                clickHandler?.Invoke(_action);
                Dismiss();
            };
            return this;
        }

        public Snackbar SetActionTextColor(Color color)
        {
            _action.SetTextColor(color);
            return this;
        }

        /// <summary>
        /// Only records the deadline and makes this snackbar Current. Nothing is added to the
        /// parent view and no callbacks run, unlike Material, which animates the snackbar into the
        /// view hierarchy.
        /// </summary>
        public void Show()
        {
            var millis = Duration == LengthShort ? 1500 : Duration == LengthLong ? 2750 : Duration > 0 ? Duration : -1;
            _until = millis < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(millis * DurationFactor);
            lock (Gate)
            {
                _current?.Dismiss();
                IsShown = true;
                _current = this;
            }
        }

        public void Dismiss()
        {
            lock (Gate)
            {
                IsShown = false;
                if (_current == this) _current = null;
            }
        }

        /// <summary>Drops the snackbar once its time is up.</summary>
        internal bool Expire()
        {
            // Expiry is checked only when Current is read, so IsShown stays true past the deadline
            // until then; Material dismisses on a timer.
            if (IsShown && DateTime.UtcNow >= _until) Dismiss();
            return !IsShown;
        }

        /// <summary>The action button (for a tap).</summary>
        internal Button ActionView => _action;
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }

        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void Show() => Visibility = ViewStates.Visible;

        public void Hide(OnVisibilityChangedListener listener)
        {
            Visibility = ViewStates.Gone;
            if (listener != null) Post(() => listener.OnHidden(this));
        }

        public abstract class OnVisibilityChangedListener : Java.Lang.Object
        {
            public virtual void OnShown(FloatingActionButton fab) { }

            public virtual void OnHidden(FloatingActionButton fab) { }
        }
    }
}
