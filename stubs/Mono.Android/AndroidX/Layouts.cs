// Stand-in for the AndroidX layouts (Xamarin.AndroidX.DrawerLayout, ConstraintLayout, CoordinatorLayout,
// SwipeRefreshLayout): DrawerLayout keeps which drawer (a child with layout_gravity start/end) is open and tells its
// listeners on the main looper as an animated drawer would; SwipeRefreshLayout raises Refresh when swiped.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public const int StateIdle = 0;
        public const int StateSettling = 2;

        private readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();
        private readonly HashSet<View> _open = new HashSet<View>();

        public DrawerLayout(Context context) : base(context) { }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public DrawerLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public interface IDrawerListener
        {
            void OnDrawerClosed(View drawerView);

            void OnDrawerOpened(View drawerView);

            void OnDrawerSlide(View drawerView, float slideOffset);

            void OnDrawerStateChanged(int newState);
        }

        public void AddDrawerListener(IDrawerListener listener) => _listeners.Add(listener);

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(attrs);

        public bool IsDrawerOpen(int drawerGravity) => FindDrawer(drawerGravity) is { } drawer && _open.Contains(drawer);

        public bool IsDrawerOpen(View drawer) => _open.Contains(drawer);

        public void OpenDrawer(int gravity) => OpenDrawer(FindDrawer(gravity) ?? throw new ArgumentException("No drawer view found with gravity " + gravity));

        public void OpenDrawer(View drawerView) => Move(drawerView, true);

        public void CloseDrawer(int gravity) => CloseDrawer(FindDrawer(gravity) ?? throw new ArgumentException("No drawer view found with gravity " + gravity));

        public void CloseDrawer(View drawerView) => Move(drawerView, false);

        public void CloseDrawers()
        {
            foreach (var drawer in _open.ToList()) Move(drawer, false);
        }

        /// <summary>The drawer children (those with a horizontal layout_gravity).</summary>
        internal IEnumerable<View> Drawers =>
            Enumerable.Range(0, ChildCount).Select(GetChildAt).Where(c => c.LayoutParameters is LayoutParams p && ((int)p.Gravity & 7) != 0);

        private View FindDrawer(int gravity)
        {
            // Start is taken as left and end as right (gravity & 7 equal to 5 marks end), whatever
            // the layout direction; AndroidX resolves start and end by the layout direction, so
            // right-to-left swaps them.
            var end = (gravity & 7) == 5;
            return Drawers.FirstOrDefault(d => (((int)((LayoutParams)d.LayoutParameters).Gravity & 7) == 5) == end);
        }

        private void Move(View drawer, bool open)
        {
            if (open == _open.Contains(drawer)) return;
            // The open set changes at once, so IsDrawerOpen is already true before any listener
            // hears of it; in AndroidX it becomes true only once the opening animation has
            // settled.
            if (open) _open.Add(drawer);
            else _open.Remove(drawer);

            Post(() =>
            {
                foreach (var listener in _listeners.ToList()) listener.OnDrawerStateChanged(StateSettling);
                foreach (var listener in _listeners.ToList()) listener.OnDrawerSlide(drawer, open ? 1f : 0f);
                foreach (var listener in _listeners.ToList())
                {
                    if (open) listener.OnDrawerOpened(drawer);
                    else listener.OnDrawerClosed(drawer);
                }

                foreach (var listener in _listeners.ToList()) listener.OnDrawerStateChanged(StateIdle);
            });
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            internal LayoutParams(IAttributeSet attrs) : base(attrs)
            {
                var gravity = attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, "layout_gravity");
                // Only one exact keyword is recognised; AndroidX parses combined gravity values
                // such as start|center_vertical.
                Gravity = gravity switch
                {
                    "start" => GravityFlags.Start,
                    "left" => GravityFlags.Left,
                    "end" => GravityFlags.End,
                    "right" => GravityFlags.Right,
                    _ => GravityFlags.NoGravity,
                };
            }

            public GravityFlags Gravity { get; set; }
        }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context) { }

        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context) { }

        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public CoordinatorLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected CoordinatorLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }

        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Refreshing { get; set; }

        public event EventHandler Refresh;

        /// <summary>
        /// Ignored here; AndroidX sets the spinner's colors from these resources.
        /// </summary>
        public void SetColorSchemeResources(params int[] colorResIds) { }

        /// <summary>The pull-down gesture: shows the spinner and raises <see cref="Refresh"/>.</summary>
        public bool PerformRefresh()
        {
            if (!Enabled || Refreshing) return false;
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
