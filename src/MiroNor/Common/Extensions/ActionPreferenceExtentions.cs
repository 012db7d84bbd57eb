using System.Runtime.CompilerServices;
using MiroNor.Common.Device;

namespace MiroNor.Common.Extensions
{
    public static class ActionPreferenceExtentions
    {
        /// <summary>
        /// Evaluates a preference value if it allows an action to be processed
        /// </summary>
        /// <param name="preference">The preference-value</param>
        /// <returns>true if the action is generally allowed</returns>
        public static bool IsAllowed(this ActionPreference preference)
        {
            switch (preference)
            {
                case ActionPreference.On:
                case ActionPreference.On | ActionPreference.UserPreference:
                case ActionPreference.OnDisabled:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Evaluates a preference value if it forbids changes to the preference itself
        /// </summary>
        /// <param name="preference">The preference-value</param>
        /// <returns>true if the preference cannot be changed</returns>
        public static bool IsDisabled(this ActionPreference preference)
        {
            return preference.HasFlag(ActionPreference.Disabled);
        }

        /// <summary>
        /// Toggles a preference-value if and only if it is not disabled
        /// </summary>
        /// <param name="preference">The preference to change</param>
        /// <returns>The new preference</returns>
        public static ActionPreference GetToggled(this ActionPreference preference)
        {
            if (IsDisabled(preference))
                return preference;

            var newPreference = preference;
            if (IsAllowed(newPreference))
            {
                newPreference &= ~ActionPreference.On;
                newPreference |= ActionPreference.Off;
            }
            else
            {
                newPreference &= ~ActionPreference.Off;
                newPreference |= ActionPreference.On;
            }

            return newPreference;
        }

        /// <summary>
        /// Sets a preference-value if and only if it is not disabled
        /// </summary>
        /// <param name="preference">The preference to change</param>
        /// <param name="value">True when something in that preference is to be allowed.</param>
        /// <returns>The new preference</returns>
        public static ActionPreference SetStatus(this ActionPreference preference, bool value)
        {
            if (IsDisabled(preference))
                return preference;

            var newPreference = preference;
            if (value)
            {
                newPreference &= ~ActionPreference.Off;
                newPreference |= ActionPreference.On;
            }
            else
            {
                newPreference &= ~ActionPreference.On;
                newPreference |= ActionPreference.Off;
            }

            return newPreference;
        }
    }
}
