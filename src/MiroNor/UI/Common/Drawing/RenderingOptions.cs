/*
 * Treats one shared white brush as a current-color marker and tests brushes and pens against it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MiroNor.UI.Common.Drawing
{
    public static class RenderingOptions
    {
        public static Brush CurrentColorBrush { get; } = new SolidBrush(Color.White);

        #region Brush Extensions

        public static bool IsCurrentColor(this Brush @this)
        {
            // Matches only that exact instance; another white SolidBrush does not.
            return @this == CurrentColorBrush;
        }

        #endregion

        #region Pen Extensions

        public static bool IsCurrentColor(this Pen @this)
        {
            // Pens match by value: any solid pen whose ARGB is opaque white.
            return @this.PenType == PenType.SolidColor
                && @this.Color.ToArgb() == ((SolidBrush)CurrentColorBrush).Color.ToArgb();
        }

        #endregion
    }
}
