using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;
using MiroNor.Common.Droid.Extensions;
using MiroNor.NotificationReceiver.Portable.Data;

namespace MiroNor.NotificationReceiver.Droid.Utils
{
	/// <summary>
	/// Helpers of the notification alert: the theme of a priority, dimensions and backgrounds.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Gets the theme (style id) of the alert of a notification with the given priority.
		/// </summary>
		public static int GetPriorityTheme(int priority)
		{
			// Any priority other than Critical, High or Normal gets the Low theme.
			switch (priority)
			{
				case Priority.Critical:
					return Resource.Style.AlertTheme_Critical;
				case Priority.High:
					return Resource.Style.AlertTheme_High;
				case Priority.Normal:
					return Resource.Style.AlertTheme_Normal;
				default:
					return Resource.Style.AlertTheme_Low;
			}
		}

		/// <summary>
		/// Gets a dimension in pixels.
		/// </summary>
		public static float GetDimens(int dimensionId, Resources resources)
		{
			// GetDimension converts the resource to pixels for the current density. The result can
			// be fractional.
			return resources.GetDimension(dimensionId);
		}

		/// <summary>
		/// Sets the background of <paramref name="target"/> (a view of <paramref name="root"/>): the given shape, or a
		/// shape of the given colour with the given corner radius.
		/// </summary>
		public static void SetCustomBackgroundLayout(View root, View target, int? shapeRes, int? colorRes, float? radius)
		{
			if (target == null)
			{
				return;
			}

			// A shape resource takes precedence; the colour and radius are then ignored.
			if (shapeRes.HasValue)
			{
				target.SetBackgroundResource(shapeRes.Value);
				return;
			}

			// With neither a colour nor a radius, the background becomes an empty
			// GradientDrawable.
			var shape = new GradientDrawable();
			if (colorRes.HasValue)
			{
				// root supplies only the context for resolving the colour.
				shape.SetColor(root.Context.GetColorOf(colorRes.Value).ToArgb());
			}

			if (radius.HasValue)
			{
				shape.SetCornerRadius(radius.Value);
			}

			target.Background = shape;
		}
	}
}
