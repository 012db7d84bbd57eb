// Stand-in for Android.Views.Animations and Android.Views.InputMethods (Mono.Android): view animations keep their
// parameters and running state (nothing is drawn); the input method manager has no soft keyboard to hide.
using Android.OS;

namespace Android.Views.Animations
{
    public enum Dimension
    {
        Absolute = 0,
        RelativeToSelf = 1,
    }

    public enum RepeatMode
    {
        Restart = 1,
        Reverse = 2,
    }

    public interface IInterpolator
    {
        float GetInterpolation(float input);
    }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => input;
    }

    public abstract class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }

        public int RepeatCount { get; set; }

        public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;

        public IInterpolator Interpolator { get; set; }

        public bool HasStarted { get; private set; }

        public bool HasEnded { get; private set; }

        public void Start()
        {
            HasStarted = true;
            HasEnded = false;
        }

        public void Cancel() => HasEnded = true;
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue)
        {
            FromDegrees = fromDegrees;
            ToDegrees = toDegrees;
        }

        public float FromDegrees { get; }

        public float ToDegrees { get; }
    }
}

namespace Android.Views.InputMethods
{
    [System.Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    /// <summary>The soft keyboard service: there is no keyboard on the stand-in device, so it is never shown.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}
