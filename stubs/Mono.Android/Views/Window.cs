// Stand-in for Android.Views.Window (Mono.Android): the window of an activity or dialog. It holds the decor view with the
// content frame (Android.Resource.Id.Content) that SetContentView fills from a layout, the window flags, type, layout
// size, status-bar colour and background, and the options menu of an activity (Menu).
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;

namespace Android.Views
{
    [System.Flags]
    public enum WindowManagerFlags
    {
        None = 0,
        KeepScreenOn = 0x80,
        ShowWhenLocked = 0x80000,
        TurnScreenOn = 0x200000,
        DismissKeyguard = 0x400000,
        TranslucentStatus = 0x4000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }

    public enum WindowManagerTypes
    {
        Application = 2,
        SystemAlert = 2003,
        ApplicationOverlay = 2038,
    }

    /// <summary>The layout parameters of a window.</summary>
    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }

        public WindowManagerFlags Flags { get; set; }

        public WindowManagerTypes Type { get; set; } = WindowManagerTypes.Application;
    }

    /// <summary>
    /// Android's Window is abstract, and the platform implementation builds its decor; this class
    /// is concrete and builds a bare FrameLayout decor around the content frame in its constructor.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        private readonly FrameLayout _content;

        public Window(Context context)
        {
            Context = context;
            var decor = new FrameLayout(context);
            _content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
            // The content frame is the decor's only child here, whereas in Android it sits deeper
            // inside a system layout.
            decor.AddView(_content, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            DecorView = decor;
            Menu = new Menu(context);
        }

        public Context Context { get; }

        public View DecorView { get; }

        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        /// <summary>The options menu of the activity that owns this window.</summary>
        public IMenu Menu { get; }

        public Color StatusBarColor { get; private set; }

        public Drawable BackgroundDrawable { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;

        public void SetStatusBarColor(Color color) => StatusBarColor = color;

        public void SetType(WindowManagerTypes type) => Attributes.Type = type;

        public void SetLayout(int width, int height)
        {
            Attributes.Width = width;
            Attributes.Height = height;
        }

        public void SetBackgroundDrawable(Drawable drawable) => BackgroundDrawable = drawable;

        public void SetBackgroundDrawableResource(int resId) => BackgroundDrawable = Drawable.Create(Context, resId);

        public void SetContentView(int layoutResId)
        {
            _content.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResId, _content, true);
        }

        public void SetContentView(View view) => SetContentView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));

        public void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            _content.RemoveAllViews();
            _content.AddView(view, @params);
        }

        public void AddContentView(View view, ViewGroup.LayoutParams @params) => _content.AddView(view, @params);

        public View FindViewById(int id) => DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => DecorView.FindViewById<T>(id);
    }
}
