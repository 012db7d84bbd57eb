using System;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;

namespace MiroNor.Common.Droid.Extensions
{
	/// <summary>
	/// Represents a collection of helper methods related to <see cref="Window"/>.
	/// </summary>
	public static class WindowExtensions
	{
		/// <summary>
		/// Marks if the window is shown, turned on and kept on when the device is locked.
		/// </summary>
		/// <param name="window">The <see cref="Window"/>.</param>
		/// <param name="showWhenLocked">Whether or not the <see cref="Window"/> is shown when locked.</param>
		/// <exception cref="ArgumentNullException">Thrown when any condition is met.
		/// 1. <paramref name="window"/> is <see langword="null" />.</exception>
		public static void SetShowWhenLocked(this Window window, bool showWhenLocked)
		{
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            // The four flags are added or cleared as one set, so a caller cannot keep one, such as
            // KeepScreenOn, while toggling the others.
            var flags = WindowManagerFlags.ShowWhenLocked |
                        WindowManagerFlags.DismissKeyguard |
                        WindowManagerFlags.TurnScreenOn |
                        WindowManagerFlags.KeepScreenOn;

			if (showWhenLocked)
			{
				window.AddFlags(flags);
			}
			else
			{
				window.ClearFlags(flags);
			}
		}

		/// <summary>
		/// Determines the type.
		/// </summary>
		/// <param name="window">The window.</param>
		public static void SetType(this Window window)
		{
			// Apps targeting API 26 and later cannot use SystemAlert for overlays, so
			// ApplicationOverlay is used there. Both need the overlay permission, and the type
			// must be set before the window is added.
			window.SetType(Build.VERSION.SdkInt >= BuildVersionCodes.O
				? WindowManagerTypes.ApplicationOverlay
				: WindowManagerTypes.SystemAlert);
		}
	}
}
