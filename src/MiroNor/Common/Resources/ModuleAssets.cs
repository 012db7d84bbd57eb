/*
 * Supplies the common pause and resume shortcuts and three app-status notification templates,
 * turning their activity into static events. The shortcut callbacks raise PauseShortcutPressed or
 * ResumeShortcutPressed. All three templates send responses to
 * OnAppStatusNotificationResponseReceived, which maps an action key to the pause or resume
 * response event. All assets are static and can be replaced through protected setters, while the
 * virtual Get methods report their current values.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Device;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;

namespace MiroNor.Common.Resources
{
    public class ModuleAssets : IHasShortcuts, IHasNotificationTemplates
    {
        public static event Action PauseShortcutPressed;
        public static event Action ResumeShortcutPressed;

        /// <summary>
        /// Captions are read from FrameworkStrings once, when the static initializers run, so they
        /// use the culture in effect at that moment.
        /// </summary>
        public static IShortcut PauseShortcut { get; protected set; } =
            new Shortcut("SC_COMMON_PAUSE", 0, FrameworkStrings.Caption_Pause, () => { PauseShortcutPressed?.Invoke(); });

        public static IShortcut ResumeShortcut { get; protected set; } =
            new Shortcut("SC_COMMON_RESUME", 0, FrameworkStrings.Caption_Unpause, () => { ResumeShortcutPressed?.Invoke(); });

        /// <summary>
        /// Template keys differ from action keys; the response handler matches only the action
        /// keys.
        /// </summary>
        public const string AppStatusNotificationPauseDisabledTemplateKey = "APP_STATUS_PAUSE_DISABLED";
        public const string AppStatusNotificationPauseTemplateKey = "APP_STATUS_PAUSE";
        public const string AppStatusNotificationResumeTemplateKey = "APP_STATUS_RESUME";

        public const string AppStatusNotificationPauseAction = "APPSTATUS_PAUSE";
        public const string AppStatusNotificationResumeAction = "APPSTATUS_RESUME";

        #region IHasShortcuts

        public virtual IEnumerable<IShortcut> GetShortcuts()
        {
            // Resume is yielded before pause, and the property values are read when the sequence
            // is enumerated.
            yield return ResumeShortcut;
            yield return PauseShortcut;
        }

        #endregion

        #region IHasNotificationTemplates

        public virtual IEnumerable<IActionableNotificationTemplate> GetTemplates()
        {
            yield return AppStatusNotificationPauseDisabledTemplate;
            yield return AppStatusNotificationPauseTemplate;
            yield return AppStatusNotificationResumeTemplate;
        }

        /// <summary>
        /// This template offers no actions but shares the same response handler.
        /// </summary>
        public static IActionableNotificationTemplate AppStatusNotificationPauseDisabledTemplate { get; protected set; } =
            new ActionableNotificationTemplate(AppStatusNotificationPauseDisabledTemplateKey, string.Empty, string.Empty,
                new INotificationAction[0],
            OnAppStatusNotificationResponseReceived);

        public static IActionableNotificationTemplate AppStatusNotificationPauseTemplate { get; protected set; } =
            new ActionableNotificationTemplate(AppStatusNotificationPauseTemplateKey, string.Empty, string.Empty, new INotificationAction[]
            {
                new NotificationAction(AppStatusNotificationPauseAction, FrameworkStrings.Caption_Pause)
            },
            OnAppStatusNotificationResponseReceived);

        public static IActionableNotificationTemplate AppStatusNotificationResumeTemplate { get; protected set; } =
            new ActionableNotificationTemplate(AppStatusNotificationResumeTemplateKey, string.Empty, string.Empty, new INotificationAction[]
            {
                new NotificationAction(AppStatusNotificationResumeAction, FrameworkStrings.Caption_Unpause)
            },
            OnAppStatusNotificationResponseReceived);

        /// <summary>
        /// Responses other than the two action keys, including null, match no case and raise no
        /// event.
        /// </summary>
        public static void OnAppStatusNotificationResponseReceived(INotification notification, string response)
        {
            switch (response)
            {
                case AppStatusNotificationPauseAction:
                    AppStatusNotificationPauseResponseReceived?.Invoke(notification);
                    break;
                case AppStatusNotificationResumeAction:
                    AppStatusNotificationResumeResponseReceived?.Invoke(notification);
                    break;
            }
        }

        /// <summary>
        /// Subscribers receive the notification that the response came from.
        /// </summary>
        public static event Action<INotification> AppStatusNotificationPauseResponseReceived;
        public static event Action<INotification> AppStatusNotificationResumeResponseReceived;

        #endregion
    }
}
