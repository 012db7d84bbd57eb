/*
 * Actionable notifications channel under its own type, adding nothing to its base class.
 */
using MiroNor.Common.Timing;

namespace MiroNor.Common.Notifiers
{
    public sealed class SystemNotificationsChannel : ActionableNotificationsChannel, ISystemNotificationsChannel
    {
        public SystemNotificationsChannel(IActionableNotifier notifier, IClock clock) : base(notifier, clock)
        {
        }
    }
}
