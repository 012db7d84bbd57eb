using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace MiroNor.Common.Droid.Widget
{
    /// <summary>
    /// Implements a simple Slide label (slider) that makes it easy to simulate a "Slide to Start" for example
    /// </summary>
    public sealed class Slider : RelativeLayout
    {
        private RelativeLayout _sliderLayout;
        private ImageButton _slideButton;
        private TextView _slideLabel;

        public Slider(Context context) : base(context)
        {
            Initialize(context);
        }

        public Slider(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }
        
        /// <summary>
        /// Raised only while the slider layout is not already Gone. Nothing in this class makes it
        /// visible again.
        /// </summary>
        public event Action OnSlideCompleted;


        /// <summary>
        /// Sets slider explicit background color. You can set alpha to add transparency
        /// </summary>
        /// <param name="color">Color</param>
        public void SetSliderBackgroundColor(Color color)
        {
            _sliderLayout.SetBackgroundColor(color);
            _slideButton.SetColorFilter(color);
        }

        /// <summary>
        /// Applies a ColorState to the slide button background
        /// </summary>
        /// <param name="color">Color</param>
        public void SetSliderColor(Color color)
        {
            _slideButton.BackgroundTintList = ColorStateList.ValueOf(color);
        }

        /// <summary>
        /// Sets the size of the slide button
        /// </summary>
        /// <param name="width">Button width</param>
        /// <param name="height">Button height</param>
        public void SetSliderSize(int width, int height)
        {
            // Replaces the params wholesale, so rules set in the layout XML, such as vertical
            // centering, are dropped.
            _slideButton.LayoutParameters = new LayoutParams(width, height);
        }

        public void SetSliderLabel(string text)
        {
            _slideLabel.Text = text;
        }

        /// <summary>
        /// Set slider's content position to top
        /// </summary>
        public void SetSliderContentToTop()
        {
            _slideLabel.Gravity = GravityFlags.Top;
            // This cast only works if the button's parent in the Slider layout is a
            // RelativeLayout.
            var layoutProperties = (LayoutParams)_slideButton.LayoutParameters;
            layoutProperties.RemoveRule(LayoutRules.CenterVertical);
            // Reassigning the params makes the removed rule take effect on the next layout.
            _slideButton.LayoutParameters = layoutProperties;
            _slideButton.SetY(0f);

        }

        /// <summary>
        /// Loads layout and motion event listener interface for button.
        /// </summary>
        /// <param name="context">Context</param>
        private void Initialize(Context context)
        {
            // With a null root, the layout_* attributes on the XML root are ignored, and AddView
            // later applies default params.
            var rootView = LayoutInflater.From(context).Inflate(Resource.Layout.Slider, null);

            _sliderLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.Slider);
            _slideButton = rootView.FindViewById<ImageButton>(Resource.Id.SlideButton);
            _slideLabel = rootView.FindViewById<TextView>(Resource.Id.SlideLabel);
            

            // These locals are captured by the touch handler and shared across all its events.
            var buttonLeftPosition = 0;
            var buttonRightPosition = 0;
            var initialButtonXPosition = 0;
            _slideButton.SetX(initialButtonXPosition);

            _slideButton.Touch += (sender, args) =>
            {
                View view = (View) sender;

                switch (args.Event.Action)
                {
                    case MotionEventActions.Up:
                        // Releasing snaps the button back to the start. Layout is called directly,
                        // so a later layout pass of the parent repositions the button from its
                        // params.
                        _slideButton.Layout(initialButtonXPosition, view.Top, initialButtonXPosition + view.Width, view.Bottom);
                        break;

                    case MotionEventActions.Move:
                        var parentLocation = new int[2];
                        ((View)view.Parent).GetLocationOnScreen(parentLocation);
                        // Keeps the finger at the button's pivot (its centre by default). Example:
                        // RawX 250, parent at screen x 50 and PivotX 30 give a left edge of 170.
                        buttonLeftPosition = (int)(args.Event.RawX - parentLocation[0] - (int)_slideButton.PivotX);
                        buttonRightPosition = buttonLeftPosition + view.Width;
                        _slideButton.Layout(buttonLeftPosition, view.Top, buttonRightPosition, view.Bottom);

                        // Completes once the button's right edge passes the root view's right
                        // edge. Hiding the layout first keeps further moves from raising the event
                        // again.
                        if (buttonRightPosition > rootView.Right && _sliderLayout.Visibility != ViewStates.Gone)
                        {
                            _sliderLayout.Visibility = ViewStates.Gone;
                            OnSlideCompleted?.Invoke();
                        }
                        break;
                }
            };

            AddView(rootView);
        }
    }
}
