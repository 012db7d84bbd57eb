namespace MiroNor.Common.Droid.Notification {
    using System;

    using MiroNor.Common.Annotations;

    using Java.Lang;

    /// <summary>
    ///     A temp factory for creating notification content intent commands
    /// </summary>
    public class NotificationContentCommand {
        /// <summary>
        /// Commands are this marker followed by "_" and a Java class name, for example
        /// "StartActivity_a.b.MainActivity".
        /// </summary>
        private const string StartActivityCommand = "StartActivity";

        /// <summary>
        ///     Builds activity start command for use as a notification content press action.
        /// </summary>
        /// <param name="type">
        ///     The <c>Activity</c> type to start with the content press.
        /// </param>
        /// <returns>
        ///     The command string
        /// </returns>
        public static string BuildStartActivityCommand(Type type) {
            // Class.FromType gives the Java class name for the type, so the command carries the
            // name Android resolves rather than the .NET type name.
            return GetCommandSuffix(StartActivityCommand) + Class.FromType(type).Name;
        }

        /// <summary>
        ///     Checks is <c>commandString</c> parameter a string responsible for starting an activity on notification click.
        /// </summary>
        /// <param name="command">
        ///     String to check.
        /// </param>
        /// <returns>
        ///     <c>True</c> in case of <c>string</c> is command for activity start, <c>False</c> otherwise.
        /// </returns>
        public static bool IsStartActivityCommand(string command) {
            // Null, empty or whitespace input returns false instead of throwing.
            return !string.IsNullOrWhiteSpace(command) && command.StartsWith(GetCommandSuffix(StartActivityCommand));
        }
        /// <summary>
        ///     Returns the string with class name from <c>commandString</c> or null if <c>commandString</c> is not command for activity start.
        /// </summary>
        /// <param name="command">
        ///     String to parse.
        /// </param>
        /// <returns>
        ///     String with activity class name or null.
        /// </returns>
        [CanBeNull]
        public static string GetStartActivityClassName(string command) {
            if (IsStartActivityCommand(command)) {
                // Strips the "StartActivity_" prefix (14 characters); a command that is only the
                // prefix yields an empty string.
                return command.Substring(GetCommandSuffix(StartActivityCommand).Length);
            } else {
                return null;
            }
        }

        private static string GetCommandSuffix(string command) {
            return command + "_";
        }
    }
}
