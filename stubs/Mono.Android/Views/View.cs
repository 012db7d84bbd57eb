// Stand-in for Android.Views.View (Mono.Android): a view object with an id, a context, a parent, visibility, enabled and
// clickable states, click and touch events, measure/layout geometry with MeasureSpec, padding, background, tag, and
// Animate() (property changes applied on the next message of the main looper). Nothing is drawn: the device program
// reads the view tree through ScreenDump.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1 << 30,
        AtMost = unchecked((int)(2u << 30)),
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        LayoutStable = 256,
        LayoutHideNavigation = 512,
        LayoutFullscreen = 1024,
    }

    public class View : Java.Lang.Object
    {
        private ViewStates _visibility;
        private int _left, _top, _right, _bottom;

        public View(Context context) => Context = context;

        /// <summary>
        /// Attributes and styles are ignored here, unlike Android, which applies them from the
        /// layout.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public const int NoId = -1;

        public Context Context { get; private set; }

        public Resources Resources => Context?.Resources;

        public int Id { get; set; } = NoId;

        public ViewGroup Parent { get; internal set; }

        public Java.Lang.Object Tag { get; set; }

        public ViewStates Visibility
        {
            get => _visibility;
            set => _visibility = value;
        }

        /// <summary>True if this view and all its ancestors are visible.</summary>
        public bool IsShown => _visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

        public virtual bool Enabled { get; set; } = true;

        public bool Clickable { get; set; }

        public bool ClipToOutline { get; set; }

        public bool HorizontalScrollBarEnabled { get; set; } = true;

        public bool VerticalScrollBarEnabled { get; set; } = true;

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Drawable Background { get; set; }

        public ColorStateList BackgroundTintList { get; set; }

        public float Alpha { get; set; } = 1f;

        public float Rotation { get; set; }

        public float TranslationY { get; set; }

        public float PivotX => Width / 2f;

        public float X { get; private set; }

        /// <summary>
        /// X stands alone here; Android derives it from Left plus TranslationX.
        /// </summary>
        public void SetX(float x) => X = x;

        public void SetY(float y) => TranslationY = y - _top;

        public int Left => _left;

        public int Top => _top;

        public int Right => _right;

        public int Bottom => _bottom;

        public int Width => _right - _left;

        public int Height => _bottom - _top;

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        /// <summary>The animation started by <see cref="StartAnimation"/>, if any.</summary>
        public Android.Views.Animations.Animation Animation { get; private set; }

        /// <summary>The token of the window this view is attached to: the view's root.</summary>
        public IBinder WindowToken => null;

        public event EventHandler Click;

        public event EventHandler<TouchEventArgs> Touch;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundResource(int resId) => Background = resId == 0 ? null : Drawable.Create(Context, resId);

        internal bool HasClickListeners => Click != null;

        internal bool HasTouchListeners => Touch != null;

        /// <summary>Calls the click listeners, as a tap on the view does; false if nothing listens.</summary>
        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>Delivers a touch event to the touch listeners, then to <see cref="OnTouchEvent"/>.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // Listeners run here even for a disabled view; Android skips them then.
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled) return true;
            }

            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Android consumes every action on a clickable view, even disabled; here only an up
            // counts.
            if (e.Action == MotionEventActions.Up && Enabled && (Clickable || Click != null)) return PerformClick();
            return false;
        }

        /// <summary>
        /// Always true here; Android gives false for a view that cannot take focus.
        /// </summary>
        public virtual bool RequestFocus() => true;

        public bool Post(Action action)
        {
            new Handler(Looper.MainLooper).Post(action);
            return true;
        }

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public virtual bool CanScrollVertically(int direction) => false;

        public ViewPropertyAnimator Animate() => _animator ??= new ViewPropertyAnimator(this);

        private ViewPropertyAnimator _animator;

        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
            Animation = animation;
            animation?.Start();
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(GetDefaultSize(SuggestedMinimumWidth, widthMeasureSpec), GetDefaultSize(SuggestedMinimumHeight, heightMeasureSpec));
        }

        /// <summary>
        /// Padding here; Android takes the minimum width or the background's, whichever is larger.
        /// </summary>
        protected virtual int SuggestedMinimumWidth => PaddingLeft + PaddingRight;

        protected virtual int SuggestedMinimumHeight => PaddingTop + PaddingBottom;

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public static int GetDefaultSize(int size, int measureSpec)
        {
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.Exactly:
                    return MeasureSpec.GetSize(measureSpec);
                // Android gives the spec size for AtMost too, not the smaller.
                case MeasureSpecMode.AtMost:
                    return Math.Min(size, MeasureSpec.GetSize(measureSpec));
                default:
                    return size;
            }
        }

        /// <summary>The view's top left corner on the screen: its position summed over its parents.</summary>
        public void GetLocationOnScreen(int[] location)
        {
            location[0] = location[1] = 0;
            for (View view = this; view != null; view = view.Parent)
            {
                location[0] += view.Left;
                location[1] += view.Top;
            }
        }

        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != _left || t != _top || r != _right || b != _bottom;
            _left = l;
            _top = t;
            _right = r;
            _bottom = b;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        public override string ToString() => GetType().Name + (Id != NoId ? "#" + (ResourceTable.GetEntryName(Id) ?? Id.ToString()) : string.Empty);

        /// <summary>Measures a view.</summary>
        public static class MeasureSpec
        {
            private const int ModeMask = unchecked((int)0xC0000000);

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);

            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);

            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }
    }

    /// <summary>Animates properties of a view: the end values are set on the next message of the main looper.</summary>
    public sealed class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View _view;
        private Android.Animation.Animator.IAnimatorListener _listener;
        private Action _pending;
        private bool _scheduled;

        internal ViewPropertyAnimator(View view) => _view = view;

        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener listener)
        {
            _listener = listener;
            return this;
        }

        public ViewPropertyAnimator Rotation(float value) => Change(() => _view.Rotation = value);

        public ViewPropertyAnimator TranslationY(float value) => Change(() => _view.TranslationY = value);

        public ViewPropertyAnimator TranslationYBy(float value) => Change(() => _view.TranslationY += value);

        private ViewPropertyAnimator Change(Action change)
        {
            _pending += change;
            if (!_scheduled)
            {
                _scheduled = true;
                _view.Post(Run);
            }

            return this;
        }

        private void Run()
        {
            var changes = _pending;
            var listener = _listener;
            _pending = null;
            _scheduled = false;
            if (changes == null) return;

            var animator = new Android.Animation.ValueAnimator();
            listener?.OnAnimationStart(animator);
            // Values jump here; Android moves them over the duration.
            changes();
            listener?.OnAnimationEnd(animator);
        }
    }
}
