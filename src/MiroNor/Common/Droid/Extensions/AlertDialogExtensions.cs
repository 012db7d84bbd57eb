using Android.App;

namespace MiroNor.Common.Droid.Extensions
{
    /// <summary>
    /// Represents a collection of helper methods related to <see cref="AlertDialog"/>.
    /// </summary>
    public static class AlertDialogExtensions
    {
        /// <summary>
        /// Shows or hides the <paramref name="dialog"/>.
        /// </summary>
        /// <param name="dialog">The <see cref="AlertDialog"/>.</param>
        /// <param name="show">Whether the <paramref name="dialog"/> is shown (<see langword="true" />) or dismissed.</param>
        public static void SetState(this AlertDialog dialog, bool show)
        {
            // Checking IsShowing makes repeated calls with the same value no-ops, so Show or
            // Dismiss never runs twice in a row.
            if (show)
            {
                if (!dialog.IsShowing)
                    dialog.Show();
            }
            else if (dialog.IsShowing)
            {
                dialog.Dismiss();
            }
        }
    }
}
