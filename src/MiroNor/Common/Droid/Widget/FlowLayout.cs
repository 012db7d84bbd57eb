/*
 * Places children left to right, wrapping to a new row when the next child does not fit the
 * content width. OnMeasure walks the children to add up the row heights, and OnLayout repeats the
 * walk to place each child at its row position. Both passes skip Gone children and measure each
 * child with AtMost limits.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Views.View;

namespace MiroNor.Common.Droid.Widget
{
    public class FlowLayout : LinearLayout
    {
        public FlowLayout(Context context) : base(context)
        {
        }
        public FlowLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            // These are the right and bottom content edges measured from the view's left and top,
            // not inner sizes.
            var width = MeasuredWidth - PaddingRight;
            var height = MeasuredHeight - PaddingBottom;
            var availableWidth = width - PaddingLeft;
            var availableHeight = height - PaddingTop;
            var maxRowHeight = 0;
            var x = PaddingLeft;
            var y = PaddingTop;

            for (var i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);

                if (child.Visibility == ViewStates.Gone)
                    continue;

                // Children are measured again here, at most the inner width and height, and placed
                // at their measured size.
                child.Measure(MeasureSpec.MakeMeasureSpec(availableWidth, MeasureSpecMode.AtMost),
                  MeasureSpec.MakeMeasureSpec(availableHeight, MeasureSpecMode.AtMost));

                var childWidth = child.MeasuredWidth;
                var childHeight = child.MeasuredHeight;

                // Wraps when the child's right edge would reach or pass the right content edge; a
                // row's height is that of its tallest child.
                if (x + childWidth >= width) // If the child is off the width
                {
                    x = PaddingLeft;
                    y += maxRowHeight;
                    maxRowHeight = 0;
                }

                child.Layout(x, y, x + childWidth, y + childHeight);

                if (maxRowHeight < childHeight)
                    maxRowHeight = childHeight;

                x += childWidth;
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Here width and height are the inner size without padding, while x starts at
            // PaddingLeft; this is why the wrap test below adds PaddingLeft back.
            var width = MeasureSpec.GetSize(widthMeasureSpec) - PaddingLeft - PaddingRight;
            var height = MeasureSpec.GetSize(heightMeasureSpec) - PaddingTop - PaddingBottom;
            var x = PaddingLeft;
            var y = PaddingTop;
            var maxRowHeight = 0;
            // Children get an AtMost height only when the parent's height is AtMost; for Exactly
            // and Unspecified they are measured without a height limit.
            var availableHeightMeasure = MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.AtMost
                ? MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost)
                : MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);

            for (var i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);

                if (child.Visibility == ViewStates.Gone)
                    continue;

                child.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), availableHeightMeasure);

                // Example: inner width 300, PaddingLeft 10, children 120 wide. x goes 10, 130,
                // 250; the third child gives 250 + 120 = 370 > 310, so it starts a new row.
                if (x + child.MeasuredWidth > width + PaddingLeft)
                {
                    x = PaddingLeft;
                    y += maxRowHeight;
                    maxRowHeight = child.MeasuredHeight;
                }
                else
                {
                    maxRowHeight = Math.Max(maxRowHeight, child.MeasuredHeight);
                }

                x += child.MeasuredWidth;
            }

            // For Unspecified, or AtMost while y stays below the limit, the height becomes the sum
            // of the rows: y plus the last row's height, minus the starting padding; for Exactly
            // the spec size is kept.
            if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Unspecified ||
                MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.AtMost &&
                y < height)
            {
                height = y + maxRowHeight - PaddingTop;
            }

            // Padding is added back so the reported size covers the whole view.
            SetMeasuredDimension(width + PaddingLeft + PaddingRight, height + PaddingTop + PaddingBottom);
        }
    }
}
