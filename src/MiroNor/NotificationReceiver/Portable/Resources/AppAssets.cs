/*
 * Holds fixed identifiers for the app-status notification: a constant Guid and its collapse key.
 */
using System;

namespace MiroNor.NotificationReceiver.Portable.Resources
{
    internal class AppAssets
    {
        public static Guid AppStatusNotification { get; } = new Guid("5FEF35F5-B79E-4F64-B532-4783BA5D526C");
        
        public const string AppStatusNotificationCollapseKey = "APPSTATUS_NR_COLLAPSE_KEY";
    }
}
