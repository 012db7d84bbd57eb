/*
 * Holds app-wide color settings as hex strings in static properties, which the static constructor
 * fills with defaults.
 */
namespace MiroNor.Authorization.Portable.Colors
{
    public static class AuthorizationColor
    {
        /// <summary>
        /// The runtime runs this once, before any member is first used. A property set at startup,
        /// such as PrimaryDarker, therefore overwrites the default and is never overwritten by it.
        /// </summary>
        static AuthorizationColor()
        {
            PrimaryDarker                = "#FE6200";
            ControlPrimaryColor          = "#FFFFFF";
            ButtonEnabledColor           = "#FF9B00";
            TextColorAlphaDark           = "#61000000";
            ShadowColor                  = "#28666666";
            TextColorDarker              = "#2A2A2A";
            TextColorDark                = "#666666";
            BackgroundColorLight         = "#FFFFFF";
            BackgroundColorDark          = "#666666";
            TextColorDisabled            = "#FEA966";
            LogoBackgroundColor          = "#FFFFFF";
            PlaceholderColor               = "#737373";
        }
        
        /// <summary>
        /// Setters are public and shared by every caller, so a change made anywhere applies to all
        /// later reads. Values stay plain strings, so a malformed one is not caught here.
        /// </summary>
        public static string PrimaryDarker { get; set; }
        public static string ControlPrimaryColor { get; set; }
        public static string ButtonEnabledColor { get; set; } 
        public static string TextColorAlphaDark { get; set; } 
        public static string ShadowColor { get; set; } 
        public static string TextColorDarker { get; set; } 
        public static string TextColorDark { get; set; } 
        public static string BackgroundColorLight { get; set; } 
        public static string BackgroundColorDark { get; set; }
        public static string TextColorDisabled { get; set; }
        public static string LogoBackgroundColor { get; set; }
        public static string PlaceholderColor { get; set; }
    }
}
