/*
 * Holds the app's shared colour palette as static string properties, each a "#RRGGBB" hex value
 * set by the static constructor. Every property has a public setter, so any code can replace a
 * value at runtime, and readers after that see the replacement rather than the default.
 */
namespace MiroNor.Common.BaseColor
{
    public static class CommonColor
    {
        public static string ApplicationBackground { get; set; }

        /// <summary>
        /// The static constructor gives PrimaryColorDark and PrimaryColorAccent values unrelated to
        /// PrimaryDark and PrimaryAccent, so the similar names are not interchangeable.
        /// </summary>
        public static string Primary { get; set; }
        public static string PrimaryDark { get; set; }
        public static string PrimaryAccent { get; set; }
        public static string PrimaryColorDark { get; set; }
        public static string PrimaryColorAccent { get; set; }
        public static string TextColorDefault { get; set; }
        public static string TextColorLight { get; set; }
        public static string TextColorHint { get; set; }
        public static string TintColorDark { get; set; }
        public static string TintColorLight { get; set; }
        public static string TextColorPrimary { get; set; }
        public static string TextColorDarkGray { get; set; }
        public static string StrokeColorPrimary { get; set; }
        public static string ToolbarTextColor { get; set; }
        public static string ToolbarBackgroundColor { get; set; }
        public static string SystemNavigationBackgroundColor { get; set; }
        public static string FloatingActionBackgroundColor { get; set; }
        public static string NavigationItemColor { get; set; }
        public static string NavigationItemActiveColor { get; set; }
        public static string BadgeBackgroundColor { get; set; }
        public static string RefreshIconBackgroundColor { get; set; }

        /// <summary>
        /// Notification colours come in pairs: each severity has a fill value here and a matching
        /// border value below, e.g. Critical pairs "#fff2eb" fill with "#fe6200" border.
        /// </summary>
        public static string SystemNotificationTextColor { get; set; }
        public static string SystemNotificationSeverityCritical { get; set; }
        public static string SystemNotificationSeverityHigh { get; set; }
        public static string SystemNotificationSeverityNormal { get; set; }
        public static string SystemNotificationSeverityDefault { get; set; }

        public static string SystemNotificationBorderSeverityCritical { get; set; }
        public static string SystemNotificationBorderSeverityHigh { get; set; }
        public static string SystemNotificationBorderSeverityNormal { get; set; }
        public static string SystemNotificationBorderSeverityDefault { get; set; }

        /// <summary>
        /// Runs once, before the first access to any member, so every default is in place before
        /// any caller reads it.
        /// </summary>
        static CommonColor()
        {
            ApplicationBackground = "#EEEEEE";
            Primary = "#FF8000";
            PrimaryDark = "#FE6200";
            PrimaryAccent = "#FF9D00";
            PrimaryColorDark = "#000000";
            PrimaryColorAccent = "#448AFF";
            TextColorDefault = "#CCCCCC";
            TextColorLight = "#FFFFFF";
            TextColorHint = "#CCCCCC";
            TintColorDark = "#000000";
            TintColorLight = "#FFFFFF";
            TextColorPrimary = "#000000";
            TextColorDarkGray = "#666666";
            StrokeColorPrimary = "#000000";
            ToolbarTextColor = "#FFFFFF";
            ToolbarBackgroundColor = "#F5F5F5";
            SystemNavigationBackgroundColor = "#FFFFFF";
            FloatingActionBackgroundColor = "#000000";
            NavigationItemColor = "#666666";
            // Holds the same digits as Primary but in lower case, so an ordinal string comparison
            // of the two reports them unequal even though they name one colour.
            NavigationItemActiveColor = "#ff8000";
            BadgeBackgroundColor = "#F44336";
            RefreshIconBackgroundColor = "#fe6200";
            SystemNotificationTextColor = "#2a2a2a";
            SystemNotificationSeverityCritical = "#fff2eb";
            SystemNotificationSeverityHigh = "#fff7eb";
            SystemNotificationSeverityNormal = "#dcdcdc";
            SystemNotificationSeverityDefault = "#ffffff";
            SystemNotificationBorderSeverityCritical = "#fe6200";
            SystemNotificationBorderSeverityHigh = "#ff9200";
            SystemNotificationBorderSeverityNormal = "#848484";
            // Copies the Normal border string as it stands now; reassigning
            // SystemNotificationBorderSeverityNormal later leaves the Default border unchanged.
            SystemNotificationBorderSeverityDefault = SystemNotificationBorderSeverityNormal;

        }

    }
}
