/*
 * Sets a TextView's text color from a color resource, resolved through the view's context from API
 * 23 onward and through the view's Resources before that.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;

namespace MiroNor.Common.Droid.Extensions
{
    public static class TextViewExtensions
    {
        public static void SetCustomTextColor(this TextView textView, View view, int colorText)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                textView.SetTextColor(new Color(ContextCompat.GetColor(view.Context, colorText)));
            }
            else
            {
                textView.SetTextColor(view.Resources.GetColor(colorText));
            }
        }
    }
}
