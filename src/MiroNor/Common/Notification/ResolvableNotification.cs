using System;
using System.Threading.Tasks;

namespace MiroNor.Common.Notification
{
    /// <summary>
    /// A notification that can be resolved (e.g. by retrying what failed): <see cref="TryResolve"/> returns whether it was.
    /// </summary>
    public class ResolvableNotification : IResolvableNotification
    {
        /// <summary>
        /// Type mirrors Id, so channels keyed on Type are keyed on Id.
        /// </summary>
        public Guid Type => Id;
        public Guid Id { get; set; }
        public string CollapseKey { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Severity Severity { get; set; }

        public INotificationSound Sound { get; set; }
        public NotificationOptions Options { get; set; }

        public Func<Task<bool>> TryResolve { get; set; }
    }
}
