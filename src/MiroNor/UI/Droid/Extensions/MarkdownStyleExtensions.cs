/*
 * Reads an Android dimension resource and stores it as the markdown style's font size in "sp"
 * units, returning the same style so calls can chain.
 */
using System.Globalization;
using Android.Content;
using MiroNor.Common;
using MiroNor.UI.Common.Markdown;

namespace MiroNor.UI.Droid.Extensions
{
    public static class MarkdownStyleExtensions
    {
        public static MarkdownStyle SetFontSize(this MarkdownStyle style, Context context, int androidResourceId)
        {
            // GetDimension gives pixels, and dividing by density undoes the screen scaling, so
            // 42px at density 2 becomes "21sp". Invariant culture keeps a dot as the decimal
            // separator, as in "10.5sp".
            style.FontSize = (Maybe<string>)((context.Resources.GetDimension(androidResourceId) / context.Resources.DisplayMetrics.Density).ToString(CultureInfo.InvariantCulture) + "sp");
            return style;
        }
    }
}
