// Stand-in for Android.Animation (Mono.Android): the animator types whose listener ViewPropertyAnimator calls.
namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public interface IAnimatorListener
        {
            void OnAnimationStart(Animator animation);

            void OnAnimationEnd(Animator animation);

            void OnAnimationCancel(Animator animation);

            void OnAnimationRepeat(Animator animation);
        }
    }

    /// <summary>
    /// Empty in this stub; Android's ValueAnimator runs timed value animations.
    /// </summary>
    public class ValueAnimator : Animator
    {
    }
}
