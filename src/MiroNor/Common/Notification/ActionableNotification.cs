/*
 * Resolvable notification tied to an actionable template; Equals treats two instances as equal
 * when they are the same reference or when their templates are equal by object.Equals.
 */
using System.Diagnostics.CodeAnalysis;

namespace MiroNor.Common.Notification
{
    [SuppressMessage("ReSharper", "CheckNamespace")]
    public class ActionableNotification : ResolvableNotification, IActionableNotification
    {
        public ActionableNotification(IActionableNotificationTemplate template)
        {
            Template = template;
        }

        public IActionableNotificationTemplate Template { get; }

        public virtual bool Equals(IActionableNotification other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (this == null) return false;
            if (other == null) return false;
            // No other field of the notification takes part in this comparison.
            return object.Equals(Template, other.Template);
        }
    }
}
