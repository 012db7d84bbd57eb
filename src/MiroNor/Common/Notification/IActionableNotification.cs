/*
 * Declares notifications that can be resolved and acted on. An actionable notification carries a
 * template whose actions, sound and options shape it, and the template handles a response string
 * for a notification. The option and action enums are flags, and Severity gives a four-step scale
 * with aliases.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiroNor.Common.Notification
{
    public interface IActionableNotification : IResolvableNotification, IEquatable<IActionableNotification>
    {
        IActionableNotificationTemplate Template { get; }
    }

    public interface IActionableNotificationTemplate
    {
        string Key { get; }
        string BodyPlaceholder { get; }
        string SummaryFormat { get; }
        IEnumerable<INotificationAction> Actions { get; }
        INotificationSound Sound { get; }
        NotificationOptions Options { get; }

        void HandleResponse(INotification notification, string response);
    }

    public interface INotification
    {
        [Obsolete("Use Id instead")]
        Guid Type { get; }
        Guid Id { get; }
        string CollapseKey { get; }
        string Title { get; }
        string Description { get; }
        Severity Severity { get; }
        INotificationSound Sound { get; }
        NotificationOptions Options { get; }
    }

    public interface INotificationAction
    {
        string Key { get; }
        string Caption { get; }
        NotificationActionOptions Options { get; }
    }

    public interface IResolvableNotification : INotification
    {
        /// <summary>
        /// Exposed as a function rather than a method, so each notification supplies its own
        /// resolve attempt.
        /// </summary>
        Func<Task<bool>> TryResolve { get; }
    }

    /// <summary>
    /// Each value is a single bit, so options combine: BringAppToForeground | AllowWhileLocked is
    /// 9.
    /// </summary>
    [Flags]
    public enum NotificationActionOptions
    {
        None = 0,
        BringAppToForeground = 1,
        IrreversibleAction = 2,
        Default = 4,
        // The action may run from the lock screen, without unlocking the device first.
        AllowWhileLocked = 8
    }

    [Flags]
    public enum NotificationOptions
    {
        None = 0,
        AllowInCarMode = 1,
        SuppressWhenAppIsInForeground = 2
    }

    /// <summary>
    /// Starts at 1, so default(Severity), which is 0, matches no named member.
    /// </summary>
    public enum Severity
    {
        Low = 1,
        Normal = 2,
        High = 3,
        Critical = 4,

        // The names the modules give their system notifications, on the scale above.
        Warning = High,
        /// <summary>
        /// Aliases share values, so Enum.ToString on 4 may return Critical, Error or Fatal.
        /// </summary>
        Error = Critical,
        Fatal = Critical,
    }
}
