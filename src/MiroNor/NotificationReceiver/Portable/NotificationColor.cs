/*
 * Holds the app's notification and UI colour palette as hex strings that are set in the static
 * constructor and that any caller can overwrite through the public setters. Values use the
 * six-digit form or an eight-digit form with an extra leading byte. Several entries are filled by
 * copying another entry, such as the low-severity set mirroring the normal set, and the critical
 * border reusing the critical severity colour. A copied entry gets the value only once, when the
 * class is initialised, so setting a source property later does not change the entries that were
 * copied from it.
 */
namespace MiroNor.NotificationReceiver.Portable
{
	public static class NotificationColor
	{
		/// <summary>
		/// Order matters here: each alias is assigned after its source, since reading a source that
		/// is not yet set would copy null.
		/// </summary>
		static NotificationColor()
		{
			NotificationColorPrimary = "#212121";
			NotificationWarningColor = "#F44336";

			NotificationSeverityCritical = "#FE5000";
			NotificationCriticalProgressBarStartColor = "#FB6F2F";
			// Both the progress end colour and the border reuse the critical severity colour
			// rather than having values of their own.
			NotificationCriticalProgressEndStartColor = NotificationSeverityCritical;
			NotificationCriticalBorderColor = NotificationSeverityCritical;

			NotificationSeverityHigh = "#FFAA00";
			NotificationHighProgressBarEndColor = "#FF9600";
			NotificationHighBorderColor = "#FF9200";
			NotificationHighProgressBarStartColor = "#FEBF00";

			NotificationSeverityNormal = "#AAAAAA";
			NotificationNormalProgressBarStartColor = "#B0B0B0";
			NotificationNormalProgressBarEndColor = "#888888";
			// The normal border reuses the progress bar end colour, and the four low-severity
			// entries below copy the normal ones at initialisation.
			NotificationNormalBorderColor = NotificationNormalProgressBarEndColor;

			NotificationSeverityLow = NotificationSeverityNormal;
			NotificationLowProgressBarStartColor = NotificationNormalProgressBarStartColor;
			NotificationLowProgressBarEndColor = NotificationNormalProgressBarEndColor;
			NotificationLowBorderColor = NotificationNormalBorderColor;

			ButtonShadow = "#28666666";
			DialogShadow = "#4C000000";
			StrokeAlertButton = "#2A2A2A";
			IconBackgroundColorDarker = "#000000";
			SpinnerItemTextColor = "#000000";
			TrackTintColor = "#EEEEEE";
		}

		public static string NotificationColorPrimary { get; set; }

		public static string NotificationWarningColor { get; set; }

		public static string NotificationSeverityCritical { get; set; }

		public static string NotificationCriticalProgressBarStartColor { get; set; }

		public static string NotificationCriticalProgressEndStartColor { get; set; }

		public static string NotificationCriticalBorderColor { get; set; }

		public static string NotificationSeverityHigh { get; set; }

		public static string NotificationHighProgressBarEndColor { get; set; }

		public static string NotificationHighBorderColor { get; set; }

		public static string NotificationHighProgressBarStartColor { get; set; }

		public static string NotificationSeverityNormal { get; set; }

		public static string NotificationNormalProgressBarStartColor { get; set; }

		public static string NotificationNormalProgressBarEndColor { get; set; }
		/// <summary>
		/// Same value as NotificationNormalProgressBarEndColor by default, but set on its own
		/// afterwards.
		/// </summary>
		public static string NotificationNormalBorderColor { get; set; }

		public static string NotificationSeverityLow { get; set; }

		public static string NotificationLowProgressBarStartColor { get; set; }

		public static string NotificationLowProgressBarEndColor { get; set; }
		/// <summary>
		/// Starts equal to NotificationNormalBorderColor; the two must be changed separately.
		/// </summary>
		public static string NotificationLowBorderColor { get; set; }

		public static string ButtonShadow { get; set; }

		public static string DialogShadow { get; set; }

		public static string StrokeAlertButton { get; set; }

		public static string IconBackgroundColorDarker { get; set; }

		public static string SpinnerItemTextColor { get; set; }

		public static string TrackTintColor { get; set; }
	}
}
