// Stand-in for Android.Views input types (Mono.Android): GravityFlags, MotionEvent with MotionEventActions, KeyEvent with
// KeyEventActions and Keycode, and ContextThemeWrapper (a context with its own theme over a base context).
using System;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Left = 3,
        Right = 5,
        Top = 48,
        Bottom = 80,
        Start = 8388611,
        End = 8388613,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    /// <summary>A touch of the screen.</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        private MotionEvent(MotionEventActions action, float x)
        {
            Action = action;
            RawX = x;
        }

        public MotionEventActions Action { get; }

        public float RawX { get; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x);
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public enum Keycode
    {
        Unknown = 0,
        HeadsetHook = 79,
    }

    /// <summary>A key press or release.</summary>
    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }

        public override string ToString() => $"KeyEvent {{ action={Action}, keyCode={KeyCode} }}";
    }

    /// <summary>A context wrapper with a theme of its own, applied over the base context's theme.</summary>
    public class ContextThemeWrapper : ContextWrapper
    {
        private int _themeResource;
        private Resources.Theme _theme;

        public ContextThemeWrapper() : base(null) { }

        public ContextThemeWrapper(Context @base, int themeResId) : base(@base) => _themeResource = themeResId;

        public override Resources.Theme Theme
        {
            get
            {
                if (_theme != null) return _theme;
                _theme = Resources.NewTheme();
                var baseStyle = (BaseContext?.Theme)?.StyleResId ?? 0;
                if (baseStyle == 0) baseStyle = ResourceTable.DefaultTheme;
                if (baseStyle != 0) _theme.ApplyStyle(baseStyle, true);
                if (_themeResource != 0) _theme.ApplyStyle(_themeResource, true);
                return _theme;
            }
        }

        public override void SetTheme(int resid)
        {
            _themeResource = resid;
            _theme?.ApplyStyle(resid, true);
        }
    }
}
